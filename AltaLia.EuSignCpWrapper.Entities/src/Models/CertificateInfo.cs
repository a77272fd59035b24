/*
 * Describes one certificate as a flat bag of properties with no logic. It covers the issuer and
 * serial, subject name parts and national identifier codes, and validity and private-key periods.
 * It also holds public key data, usages and policies, CRL, OCSP, TSP and issuer access points, and
 * a monetary limit. PrivateKeyInfo holds a list of these. The date fields are non-nullable
 * DateTime, so whether some of them are present is shown by separate bool flags.
 */
using AltaLia.EuSignCpWrapper.Entities.Enums;
using System;

namespace AltaLia.EuSignCpWrapper.Entities.Models
{
    public class CertificateInfo
    {
        public bool Filled { get; set; }

        public int Version { get; set; }

        public string Issuer { get; set; }

        public string IssuerCN { get; set; }

        public string Serial { get; set; }

        public string Subject { get; set; }

        public string SubjCN { get; set; }

        public string SubjOrg { get; set; }

        public string SubjOrgUnit { get; set; }

        public string SubjTitle { get; set; }

        public string SubjState { get; set; }

        public string SubjLocality { get; set; }

        public string SubjFullName { get; set; }

        public string SubjAddress { get; set; }

        public string SubjPhone { get; set; }

        public string SubjEMail { get; set; }

        public string SubjDNS { get; set; }

        public string SubjEDRPOUCode { get; set; }

        public string SubjDRFOCode { get; set; }

        public string SubjNBUCode { get; set; }

        public string SubjSPFMCode { get; set; }

        public string SubjOCode { get; set; }

        public string SubjOUCode { get; set; }

        public string SubjUserCode { get; set; }

        public DateTime CertBeginTime { get; set; }

        public DateTime CertEndTime { get; set; }

        /// <summary>
        /// DateTime cannot be null, so a caller checks this flag to know whether the two
        /// private-key times below carry real values rather than their defaults.
        /// </summary>
        public bool PrivKeyTimesExists { get; set; }

        public DateTime PrivKeyBeginTime { get; set; }

        public DateTime PrivKeyEndTime { get; set; }

        public int PublicKeyBits { get; set; }

        public string PublicKey { get; set; }

        public string PublicKeyID { get; set; }

        public string IssuerPublicKeyID { get; set; }

        public string KeyUsage { get; set; }

        public string ExtKeyUsages { get; set; }

        public string Policies { get; set; }

        public string CrlDistribPoint1 { get; set; }

        public string CrlDistribPoint2 { get; set; }

        public bool PowerCert { get; set; }

        /// <summary>
        /// Despite the similar name, this is a bool and stands apart from the SubjectType enum
        /// property further down.
        /// </summary>
        public bool SubjType { get; set; }

        public bool SubjCA { get; set; }

        public int ChainLength { get; set; }

        public string UPN { get; set; }

        public int PublicKeyType { get; set; }

        public int KeyUsageType { get; set; }

        public string RSAModul { get; set; }

        public string RSAExponent { get; set; }

        public string OCSPAccessInfo { get; set; }

        public string IssuerAccessInfo { get; set; }

        public string TSPAccessInfo { get; set; }

        /// <summary>
        /// LimitValue is a plain int that defaults to zero, so this flag tells whether a limit is
        /// present at all.
        /// </summary>
        public bool LimitValueAvailable { get; set; }

        public int LimitValue { get; set; }

        public string LimitValueCurrency { get; set; }

        public SubjectType SubjectType { get; set; }

        public SubjectSubType SubjectSubType { get; set; }

        public string SubjUNZR { get; set; }

        public string SubjCountry { get; set; }

        public string Fingerprint { get; set; }

        public bool QualifiedElectronicSignatureCreationDevice { get; set; }
    }
}
