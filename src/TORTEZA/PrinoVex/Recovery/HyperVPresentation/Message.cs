namespace TORTEZA.PrinoVex.Recovery.HyperVPresentation
{
    /// <summary>
    /// Texts the windows show.
    /// </summary>
    public static class Message
    {
        public const string CAPTION = "PrinoVex Hyper-V Recovery";
    }
}
