namespace Calvarex.Drawer.Main
{
    /// <summary>
    /// The outcome of a licence request, as the licence server answers it.
    /// </summary>
    public enum MessageError
    {
        None,
        InvalidRequest,
        InvalidUserOrPassword,
        NoLicence,
        PortableAlreadyAssigned,
        Expired,
        ComunicationError
    }
}
