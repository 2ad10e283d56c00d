/*
 * Lists page kinds with explicit integer values, grouped as 0–2, 11–13 and 21–22, plus 129.
 */
using Xamarin.Forms;
using LANTADEX.Pages;

namespace LANTADEX
{
    public enum enPageType
    {
        StartMenu = 0
        , Info = 01
        , About = 02
        , Doc = 11
        , BuyPoint = 12
        , Goods = 13
        , DocList = 21
        , DocView = 22        
        , Contacts = 129
    }
}
