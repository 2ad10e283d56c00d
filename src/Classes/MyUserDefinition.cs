namespace LANTADEX.Classes.MyUserDefinition
{
    /// <summary>
    /// Form kinds by the IDx the server sends with each form; StartMenu switches on them.
    /// </summary>
    public static class enUserForms
    {
        public const int UserForm = 0;
        public const int SaleRetail = 1;
        public const int Order = 2;
        public const int Return = 3;
        public const int Payment = 4;
        public const int DocList = 5;
        public const int Prices = 6;
        public const int SaleLiquid = 7;
        public const int Contacts = 8;
        public const int WBs = 9;
        public const int Hall = 10;
        public const int GoodsList = 11;
        public const int Inventar = 12;
        public const int Chat = 13;
    }
}
