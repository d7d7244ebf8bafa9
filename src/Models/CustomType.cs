namespace FirmwareUpgrade.Models
{
    /// <summary>
    /// The steps of CustomProtocolModel.CustomProtocolStep, in the order they run.
    /// </summary>
    public enum CustomType
    {
        StartLink,
        FlashRadioType,
        EarseCommand,
        WriteData,
        ProgramEnd,
        StartFlashToWork
    }
}
