namespace Cyrarix.Tools.PrintTicket
{
    /// <summary>
    /// How a printer's ticket is put into a bundle: as CDATA text or as inline XML.
    /// </summary>
    public enum TicketIntegrationType
    {
        NotParsable,
        StandardXml
    }
}
