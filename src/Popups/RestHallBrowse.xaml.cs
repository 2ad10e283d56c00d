/*
 * Shows a popup with the tables of one restaurant hall and reports whether the user picked a
 * table. Confirm copies the form type and current table id from Instance.xTemp into static fields,
 * opens the popup and awaits a TaskCompletionSource. The cancel and confirm handlers complete that
 * task through setResultAction. The constructor chooses the hall, and GetTables fetches that
 * hall's tables and builds a tappable frame for each one the form type allows. Swipes step through
 * halls by OrdN.
 */
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANTADEX.Popups
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RestHallBrowse : PopupPage
	{
		/// <summary>
		/// Called with the user's answer, which completes the task Confirm is awaiting.
		/// </summary>
		private readonly Action<bool> setResultAction;

		public RestHallBrowse(Action<bool> setResultAction)
		{
			InitializeComponent();

			this.setResultAction = setResultAction;

			leftSwipeRec.Swiped += (s, e) =>
			{
				NextHall(e);
			};

			rightSwipeRec.Swiped += (s, e) =>
			{
				NextHall(e);
			};


			// With no halls the constructor stops here, so no hall is selected and no tables are
			// requested.
			if (Instance.xHall.Count() == 0) return;

			Classes.RestHalls.Item firstHall = null;


			if (Instance.xHall.Count == 1)
			{
				// A single hall is selected without asking, and no hall-choice toolbar item is
				// added.
				firstHall = Instance.SelectedHall = Instance.xHall.FirstOrDefault();
				Caption.Text = firstHall.HallName;
				GetTables();
			}
			else
			{
				if (Instance.xHall.Count > 1)
				{
					ToolbarItem newTB = new ToolbarItem();
					newTB.Text = "დარბაზი";
					newTB.Priority = 0;
					newTB.Order = ToolbarItemOrder.Primary;
					newTB.Clicked += ChooseHall;
					newTB.IconImageSource = ImageSource.FromUri(new Uri("https://media.example/content/xamarin/view.png"));

					ToolbarItems.Add(newTB);

					// ChooseHall is async void, so the constructor continues while the sheet is
					// open, and the tables load from ChooseHall once a hall is picked.
					if (Instance.SelectedHall == null) ChooseHall(null, null);
				}

				myFL.IsVisible = true;

				firstHall = Instance.SelectedHall;
				if (firstHall != null)
				{
					Caption.Text = firstHall.HallName;
					GetTables();
				}
			}
		}



		public static async Task<bool> Confirm(INavigation navigation)
		{
			var completionSource = new TaskCompletionSource<bool>();
			// These reads must happen before the popup is built, because its constructor already
			// starts GetTables, which filters by formType and tableID.
			Instance.xTemp.TryGetValue("FormType", out formType);
			Instance.xTemp.TryGetValue("TableID", out tableID);

			var popup = new RestHallBrowse(didConfirm =>
			{
				completionSource.TrySetResult(didConfirm);
			});

			await navigation.PushPopupAsync(popup);

			// Completes only when the cancel or confirm handler runs, giving false or true.
			return await completionSource.Task;
		}

		public void CancelAttendanceClicked(object sender, EventArgs e)
		{
			setResultAction?.Invoke(false);
			Navigation.PopPopupAsync();
		}

		public void ConfirmAttendanceClicked(object sender, EventArgs e)
		{
			setResultAction?.Invoke(true);
			Navigation.PopPopupAsync();
		}

		private static string formType = "";
		private static string tableID = "";

		private async void GetTables()
		{
			List<Classes.RestTables.Item> tables = null;

			var Result = await clsResult.Object(enUrlCommand.Tables, Instance.SelectedHall.ID.ToString());
			if (!Result.Successed)
			{
				await Instance.Error(Result.Message);
			}
			else
			{
				tables = Classes.RestTables.Instance(Result.Items);
			}

			// The tables are cleared on every answer, so on a failed request or an empty list no
			// earlier hall's tables stay on screen.
			myFL.Children.Clear();
			if (tables == null) return;
			if (tables.Count() == 0) return;


			var show = false;

			foreach (var t in tables)
			{
				show = false;
				// Only these two form types show tables; any other value leaves the layout empty.
				// With "forMove" and tableID "7", a table with ID 7 and Amount 30 is skipped,
				// while ID 8 with Amount 30 is shown.
				switch (formType)
				{
					case "forChange":
						if (t.Amount == 0) show = true;
						break;
					case "forMove":
						if (t.Amount > 0 && !t.ID.ToString().Equals(tableID)) show = true;
						break;
				}

				if (show)
				{
					// Free tables get a 50-wide green frame; occupied tables get a 160-wide red
					// frame, which leaves room for the amount text.
					var BorderColor = Color.Black;
					if (t.Amount == 0) BorderColor = Color.DarkGreen;
					if (t.Amount > 0) BorderColor = Color.DarkRed;

					double w = 0;
					if (t.Amount == 0) w = 50;
					if (t.Amount > 0) w = 160;

					Frame Fr = new Frame();

					var TapGesture = new TapGestureRecognizer();
					// The lambda captures this iteration's t, so each frame reports its own table.
					TapGesture.Tapped += (s, e) => Table_Clicked(t, null);

					Fr.GestureRecognizers.Add(TapGesture);

					Fr.MinimumWidthRequest = w;
					Fr.MinimumHeightRequest = 40;
					Fr.WidthRequest = w;
					Fr.HeightRequest = 40;
					Fr.Margin = 5;
					Fr.BorderColor = BorderColor;

					myFL.Children.Add(Fr);

					var StackMain = new StackLayout();
					Fr.Content = StackMain;

					var StackTop = new StackLayout();

					StackTop.Orientation = StackOrientation.Horizontal;
					StackTop.VerticalOptions = LayoutOptions.Start;

					StackTop.Children.Add(new Label { Text = t.N.ToString(), FontAttributes = FontAttributes.Bold, TextColor = BorderColor });
					StackTop.Children.Add(new Label { Text = t.AmountString, HorizontalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.End });

					StackMain.Children.Add(StackTop);

					var StackBottom = new StackLayout();
					StackBottom.VerticalOptions = LayoutOptions.End;
					StackBottom.Children.Add(new Label { Text = t.UserName, HorizontalTextAlignment = TextAlignment.Center });

					StackMain.Children.Add(StackBottom);
				}
			}
		}

		private async void ChooseHall(object sender, EventArgs e)
		{
			// Dismissing the sheet keeps the current hall selected.
			var titles = new string[Instance.xHall.Count()];

			int i = 0;
			foreach(var h in Instance.xHall)
			{
				titles[i] = h.HallName;				
				i++;
			}
			var action = await DisplayActionSheet("აირჩიეთ დარბაზი", null, null, titles);

			if (action == null) return;
			Instance.SelectedHall = null;

			foreach (var h in Instance.xHall)
			{
				// Matching is by hall name, so the first hall with the chosen title is selected.
				if (action.Equals(h.HallName))
				{
					Instance.SelectedHall = h;
					Title = h.HallName;
					GetTables();
					break;
				}
			}
		}

		private void Table_Clicked(Classes.RestTables.Item sender, EventArgs e)
		{
			// Removes every earlier entry, including FormType, so afterwards xTemp holds only this
			// table's number and id.
			Instance.xTemp.Clear();
			Instance.xTemp.Add("TableN", sender.N.ToString());
			Instance.xTemp.Add("TableID", sender.ID.ToString());
			ConfirmAttendanceClicked(null, null);
		}

		private void NextHall(SwipedEventArgs e)
		{
			if (Instance.SelectedHall == null) return;
			if (Instance.xHall == null) return;

			var ord = Instance.SelectedHall.OrdN;

			if (e.Direction == SwipeDirection.Left) ord++;
			if (e.Direction == SwipeDirection.Right) ord--;

			// OrdN is treated as running from 1 to the hall count. From hall 2 of 3, a left swipe
			// gives 3, and another left swipe gives 4, which is ignored.
			if (ord < 1 || ord > Instance.xHall.Count()) return;

			foreach (var h in Instance.xHall)
			{
				if (ord == h.OrdN)
				{
					Instance.SelectedHall = h;
					Title = h.HallName;
					GetTables();
					break;
				}
			}
		}
	}
}
