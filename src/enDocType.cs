namespace LANTADEX
{
    /// <summary>
    /// Document kinds; the numbers are the DocTypeID the server expects, and DocList's type
    /// picker lists them in this order after "all".
    /// </summary>
    public enum enDocType
    {
        None = 0
        , Sale = 1
        , Order = 2
        , Return = 3
        , Payment = 4
    }
}
