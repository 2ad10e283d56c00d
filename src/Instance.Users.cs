/*
 * Holds the static MyUser record that CheckPIN and UserType read.
 */
using Xamarin.Forms;
using LANTADEX.Classes;
using Xamarin.Essentials;
using LANTADEX.Pages;

namespace LANTADEX
{
    public partial class Instance
    {

        #region User

        public static Classes.MyUser User;

        #endregion

       
    }
}
