namespace LANTADEX.Classes.MyUserDefinition
{
    /// <summary>
    /// Form kinds by the IDx the server sends with each form; StartMenu switches on them.
    /// </summary>
    public static class enUserForms
    {
        public const int UserForm = 0;
        public const int SaleRetail = 1;
        public const int SaleOrderX = 2;
        public const int SaleOrder = 3;
        public const int PaymentInYen = 4;
        public const int DocDate = 5;
        public const int Prices = 6;
        public const int SaleLiquid = 7;
        public const int Contacts = 8;
        public const int WBs = 9;
        public const int Hall = 10;
        public const int GoodsList = 11;
        public const int C21 = 12;
        public const int Chat = 13;
    }
}
