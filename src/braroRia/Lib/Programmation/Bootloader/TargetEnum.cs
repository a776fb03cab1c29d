namespace braroRia.Lib.Programmation.Bootloader
{
    /// <summary>
    /// Cibles programmées par le bootloader; BinCodeFile en déduit la position du SN.
    /// </summary>
    public enum TargetEnum
    {
        STM32,
        MSP430,
        DSPIC33F
    }
}
