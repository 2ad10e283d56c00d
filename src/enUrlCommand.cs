/*
 * Server commands, numbered in blocks of tens with gaps between them. For example,
 * RestOrder.GetData sends Order (84) with a header ID to load a table's order.
 */
namespace LANTADEX
{
    /// <summary>
    /// Server commands; clsResult sends the number as the iud query value, so each keeps a fixed
    /// code.
    /// </summary>
    public enum enUrlCommand
    {
        /// <summary>
        /// The numbers skip values, so a new command needs an unused number. Changing an existing
        /// number changes what the server receives for that command.
        /// </summary>
        Login = 1
        , GetNameFromRs = 2
        , BuyPoints = 3
        , Goods = 4
        , Price = 5
        , CustomForm = 6
        , BuyPointID = 11
        , Customer = 12
        , Customers = 13
        , Document = 21
        , Payment = 22
        , DocList = 23
        , DocView = 24
        , Commit115 = 25
        , GoodsView = 31
        , GoodsList = 32
        , PriceList = 33
        , MyBalances = 41
        , Targets = 42
        , WayBills = 51
        , CloseWB = 52
        , Contacts = 61
        , FindContact = 62
        , FinTrans = 63
        , ChatMembers = 71
        , ChatMessages = 72
        , Halls = 81
        , Menu = 82
        , Tables = 83
        , Order = 84
        , OrderPrint = 85
        , SaveOrder = 86
        , CloseOrder = 87
        , CancelOrder = 88
        , MoveToTable = 89
        , InventarDoc = 91
        , InventarItem = 92
        , InventarSave = 93
    }
}
