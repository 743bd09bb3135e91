namespace AuroraIO
{
    /// <summary>
    /// The IO board an IODevice opens; see IOUnitConfig.BoardType.
    /// </summary>
    public enum eIOBoardType
    {
        Ajin,
        PAIX
    }
}
