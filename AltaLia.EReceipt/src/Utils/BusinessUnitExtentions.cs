/*
 * Finds the first business unit owning a registrar with the given fiscal number and returns both,
 * or two nulls when none matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AltaLia.Prro.Dto.BusinessUnit;
using AltaLia.Prro.Dto.PrroInfo;

namespace AltaLia.EReceipt.Utils;

public static class BusinessUnitExtentions
{
    public static Tuple<BusinessUnitEntity, PrroInfoEntity> FindBusinessUnitAndRegistrar(
        this List<BusinessUnitEntity> businessUnits, long registrarFiscalNumber)
    {
        PrroInfoEntity prroInfo = null;
        var businessUnit = businessUnits.FirstOrDefault(f => f.PrroInfos != null && f.PrroInfos.Any(a =>
        {
            if (a.FiscalNumber != registrarFiscalNumber)
            {
                return false;
            }

            // Any stops at this match, so the captured registrar always belongs to the returned
            // unit.
            prroInfo = a;
            return true;
        }));

        return new Tuple<BusinessUnitEntity, PrroInfoEntity>(businessUnit, prroInfo);
    }
}
