/*
 * Shows a restaurant's halls and their tables as tappable tiles, and keeps shared state in
 * Instance: the hall list, the selected hall, the menu and the user. A hall is picked
 * automatically when it is the only one, or else from a toolbar action sheet or by swiping. Each
 * hall change calls GetTables, which loads that hall's menu before its tables and then redraws the
 * tiles in myFL. Tapping a tile opens a RestTable page for that table. RefreshIcons rewrites a
 * cached icon file for each menu item, one at a time, and advances a progress bar as it goes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LANTADEX.Classes;

namespace LANTADEX.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RestHall : ContentPage
    {
        public RestHall()
        {
            InitializeComponent();
            // Both swipe recognizers send their event to NextHall, which works out the direction
            // from e.Direction.
            leftSwipeRec.Swiped += (s, e) =>
            {
                NextHall(e);
            };
            rightSwipeRec.Swiped += (s, e) =>
            {
                NextHall(e);
            };
            // Halls are loaded only when Instance holds none yet. GetHalls throws if the request
            // fails, so the constructor fails too.
            if (Instance.xHall == null)
                GetHalls();
            if (Instance.xHall.Count() == 0)
                return;
            // With exactly one hall, that hall is selected and its tables are loaded, and no
            // toolbar item is added.
            if (Instance.xHall.Count == 1)
            {
                Instance.SelectedHall = Instance.xHall.FirstOrDefault();
                this.Title = Instance.SelectedHall.HallName;
                GetTables();

            }
            // With several halls, a toolbar item lets the user switch halls. The sheet also opens
            // at once if no hall has been selected yet.
            if (Instance.xHall.Count > 1)
            {
                ToolbarItem it = new ToolbarItem { Text = "დარბაზი", Priority = 0, Order = ToolbarItemOrder.Primary };
                it.Clicked += ChooseHall;
                it.IconImageSource = ImageSource.FromUri(new Uri("https://media.example/content/xamarin/view.png"));
                ToolbarItems.Add(it);
                if (Instance.SelectedHall == null)
                    ChooseHall(null, null);
            }
        }

        /// <summary>
        /// Runs again on returning from a table page. It shows myFL again, since Table_Clicked hid
        /// it, and reloads the tables so amounts and waiters are current.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            myFL.IsVisible = true;
            if (Instance.SelectedHall != null)
            {
                this.Title = Instance.SelectedHall.HallName;
                GetTables();
            }
        }

        void GetHalls()
        {
            // Blocks on .Result until the request completes.
            clsResult R = clsResult.Object(enUrlCommand.Halls).Result;
            if (!R.Successed)
            {
                throw new Exception(R.Message);
            }
            Instance.xHall = RestHalls.Instance(R.Items);
        }
       async Task GetMenu()
        {
            // The menu is requested by the selected hall's MenuID.
            clsResult R = await clsResult.Object(enUrlCommand.Menu, Instance.SelectedHall.MenuID.ToString());
            if(!R.Successed)
            {
                 // On failure the error is shown and xMenu keeps its earlier value.
                 await Instance.Error(R.Message);
                return;
            }
            Instance.xMenu = RestMenu.Instance(R.Items);
        }
        async void GetTables()
        {
            // The menu is loaded first, so a table tapped on the drawn tiles has its hall's menu.
            await GetMenu();
            // Stays null when the request fails, so nothing is drawn.
            List<RestTables.Item> tables = null;
            clsResult R = await clsResult.Object(enUrlCommand.Tables, Instance.SelectedHall.ID.ToString());

            if (!R.Successed)
            {
                await Instance.Error(R.Message);
            }

            else
            {
                tables = RestTables.Instance(R.Items);

            }
            // The tiles are cleared on every answer, so on failure or an empty result no earlier
            // hall's tiles stay on screen.
            myFL.Children.Clear();
            if (tables != null)
            {
                if (tables.Count() > 0)
                {
                    foreach (RestTables.Item t in tables)
                    {
                        Color cr = Color.Black;
                        double w = 0;
                        // A table with no UserName is free and gets a narrow dark green tile 50
                        // wide. A table with a user is occupied and gets a dark red tile 160 wide.
                        if (string.IsNullOrEmpty(t.UserName))
                        {
                            w = 50;
                            cr = Color.DarkGreen;
                        }
                        else
                        {
                            w = 160;
                            cr = Color.DarkRed;
                        }
                        Frame f = new Frame();
                        TapGestureRecognizer tap = new TapGestureRecognizer();
                        // The foreach variable is a fresh variable on each pass, so each tile's
                        // handler opens its own table.
                        tap.Tapped += (s, e) => { Table_Clicked(t, null); };
                        f.GestureRecognizers.Add(tap);
                        f.MinimumWidthRequest = w;
                        f.MinimumHeightRequest = 40;
                        f.WidthRequest = w;
                        f.HeightRequest = 40;
                        f.Margin = new Thickness(5);
                        f.BorderColor = cr;
                        myFL.Children.Add(f);
                        StackLayout a = new StackLayout();
                        f.Content = a;
                        StackLayout a1 = new StackLayout();
                        a1.Orientation = StackOrientation.Horizontal;
                        a1.VerticalOptions = LayoutOptions.Start;
                        a1.Children.Add(new Label { Text = t.N.ToString(), FontAttributes = FontAttributes.Bold, TextColor = cr });
                        a1.Children.Add(new Label { Text = t.AmountString, HorizontalTextAlignment = TextAlignment.End, HorizontalOptions = LayoutOptions.FillAndExpand });
                        a.Children.Add(a1);
                        StackLayout a2 = new StackLayout();
                        a2.VerticalOptions = LayoutOptions.End;
                        String waiter = t.UserName;
                        // For UIL 1, the waiter's name is shown through Instance.ToLatin.
                        if (Instance.User.UIL == 1)
                            waiter = Instance.ToLatin(waiter);
                        // A name over 18 characters is cut to its first 16 plus "...". For
                        // example, a 20-character name becomes 19 characters. A null name is shown
                        // as is.
                        if (waiter != null && waiter.Length > 18)
                            waiter = waiter.Substring(0, 16) + "...";
                        a2.Children.Add(new Label { Text = waiter, HorizontalTextAlignment = TextAlignment.Center });
                        a.Children.Add(a2);
                    }
                }
            }
        }
        async void ChooseHall(object sender, EventArgs e)
        {
            // If the sheet is dismissed, the current hall, if any, stays selected.
            string[] titles = new string[Instance.xHall.Count()];
            // Titles follow the order of xHall, so the sheet lists halls in that order.
            int i = 0;
            foreach (RestHalls.Item h in Instance.xHall)
            {
                titles[i] = h.HallName;
                i++;
            }
            string action = await DisplayActionSheet("აირჩიეთ დარბაზი", null,
                     null, titles);
            if (action == null)
                return;
            // The selection is cleared before matching. If two halls share a name, the first one
            // in xHall is taken.
            Instance.SelectedHall = null;
            foreach (RestHalls.Item h in Instance.xHall)
            {
                if (action.Equals(h.HallName))
                {
                    Instance.SelectedHall = h;
                    this.Title = h.HallName;
                    GetTables();
                    break;
                }
            }
        }
        async void Table_Clicked(RestTables.Item sender, EventArgs e)
        {
            // The tiles are hidden while the table page is open. OnAppearing shows them again.
            myFL.IsVisible = false;
            RestTable rst = new RestTable(sender);
            await Navigation.PushAsync(rst);
        }
        void NextHall(SwipedEventArgs e)
        {
            if (Instance.SelectedHall == null)
                return;
            if (Instance.xHall == null)
                return;
            // OrdN is used as a position from 1 to the hall count. A left swipe moves to the next
            // hall and a right swipe to the previous one. For example, with OrdN 3 of 3 halls, a
            // left swipe gives 4 and is ignored.
            int ord = Instance.SelectedHall.OrdN;
            if(e.Direction == SwipeDirection.Left)
                ord++;
            if (e.Direction == SwipeDirection.Right)
                ord--;
            if (ord < 1 || ord > Instance.xHall.Count())
                return;
            foreach (RestHalls.Item h in Instance.xHall)
            {
                // The hall whose OrdN equals the new position is selected. If none matches,
                // nothing changes.
                if(ord==h.OrdN)
                {
                    Instance.SelectedHall = h;
                    this.Title = h.HallName;
                    GetTables();
                    break;
                }
            }
        }
       void btnRefreshIcones_Clicked(object sender, EventArgs e)
        {
            RefreshIcons();
        }

        async void RefreshIcons()
        {
            // Without a loaded menu there are no icons to refresh.
            if (Instance.xMenu == null)
                return;

            string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Icons");
            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);
            string file = String.Empty;
            // The progress bar rises by 1/Count per menu item. With 4 items it goes 0.25, 0.5,
            // 0.75 and then 1.0. With 0 items the division gives infinity in float and the loop
            // does not run.
            float step = (float)1 / Instance.xMenu.Count;
            float prgr = step;
            myProgress.IsVisible = true;
            foreach (RestMenu.Item g in Instance.xMenu)
            {
                // Each icon is stored in the Icons folder under the item's BarCode.
                file = Path.Combine(dir, g.BarCode);
                // The old file is deleted first, so an item without an icon, or one whose fetch
                // fails, ends with no cached file.
                if (File.Exists(file))
                    File.Delete(file);
                if (g.hasIcon)
                {
                    MyGoodsView v = null;
                    // The barcode is sent with a "~" prefix, and the call blocks on .Result for
                    // each item.
                    clsResult R = clsResult.Object(enUrlCommand.GoodsView, "~" + g.BarCode).Result;
                    if(!R.Successed)
                    {
                        await Instance.Error(R.Message);
                    }
                    else
                    {
                         v = new MyGoodsView(R.Items);
                    }
                    
                    // Only a successfully built view writes its Photo bytes.
                    if (v != null)
                        File.WriteAllBytes(file, v.Photo);
                }
                // The bar advances for every item, whatever happened to its icon.
                await myProgress.ProgressTo(prgr, 150, Easing.Linear);
                prgr += step;
            }
            myProgress.IsVisible = false;
           // The completion message is shown even if some items failed along the way.
           await Instance.Show("ფოტოების განახლება დასრულებულია!");
            }
    }
}
