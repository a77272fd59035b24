/*
 * Three alignment values backed by int: Left 0, Center 1, Right 2.
 */
namespace AltaLia.EReceipt.SharedModels
{
    public enum Align : int
    {
        Left = 0,
        Center = 1,
        Right = 2
    }
}
