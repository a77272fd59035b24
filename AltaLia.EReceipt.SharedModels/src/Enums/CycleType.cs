/*
 * Declares the CycleType units and PaperWidth, whose values are 53 and 80.
 */
namespace AltaLia.EReceipt.SharedModels.Enums;

public enum CycleType
{
    Hours,
    Minutes,
    Seconds,
    X
}

public enum PaperWidth
{
    Width53 = 53,
    Width80 = 80,
}
