namespace LANTADEX
{
    /// <summary>
    /// User kinds by the UserTypeID the server sends.
    /// </summary>
    public enum enUserType
    {
        Operator = 2
    }
}
