/*
 * Carries the result of unprotecting a tax receipt: the receipt number, the enclosed data, and
 * signer and sender details as lists of SignInfo.
 */
using AltaLia.EuSignCpWrapper.Entities.Enums;
using System.Collections.Generic;

namespace AltaLia.EuSignCpWrapper.Entities.Models
{
    public class TransportContainer
    {
        public int ReceiptNumber { get; set; }

        public byte[] Data { get; set; }

        public List<SignInfo> SignInfo { get; set; }

        public List<SignInfo> SenderInfo { get; set; }
    }
}
