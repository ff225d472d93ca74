namespace SelvaLix.Domain.Enumerations
{
    /// <summary>
    /// Types of the entries in tblToAcknowledge (ToAcknowledge.AckType).
    /// Same numbers as ToAcknowledge.EnumAckType.
    /// </summary>
    public enum ASAcknowledgetype
    {
        asackKeyOccur = 1                   // = ToAcknowledge.EnumAckType.analyze_for_action: roll back if not acknowledged
    }
}
