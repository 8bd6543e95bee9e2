/*
 * Builds a find-and-replace window for an Ed editor. Its controls are bound through DataContext to
 * a FindAndReplaceViewModel, which receives the editor's find, next, previous, replace and clear
 * methods as delegates. User actions call into the view model, which in turn drives the editor,
 * and closing the window clears the editor's find matches. The view model is assigned at the end
 * of the constructor, after all bindings exist.
 */
using Eto.Drawing;
using Eto.Forms;
using System;

namespace Ed.Eto {
	public class FindAndReplaceForm : global::Eto.Forms.Form {


		private TextArea findText;
		private Button findBtn;
		private Label hitsLbl;
		private TextArea replaceText;
		private Button replaceBtn;
		private CheckBox replaceAllChk;
		private RadioButtonList directionRadioButtonList;
		private CheckBox matchWholeWordChk;
		private CheckBox matchCaseChk;
		private CheckBox multilineChk;
		private RadioButtonList useRadioButtonList;




		/// <summary>
		/// Null whenever DataContext is not a FindAndReplaceViewModel. The handlers below use it
		/// without a check, so they rely on the constructor having set DataContext.
		/// </summary>
		private FindAndReplaceViewModel Vm => DataContext as FindAndReplaceViewModel;

		public FindAndReplaceForm(Ed ed) {
			Closed += (s, e) => ed.ClearFindMatchesAsync();
			Title = "Find and replace";
			findText = new TextArea {
				AcceptsReturn = false,
				AcceptsTab = true
			};
			findText.BindDataContext(c => c.Height, (FindAndReplaceViewModel m) => m.TextControlHeight);
			findText.BindDataContext(c => c.Text, (FindAndReplaceViewModel m) => m.SearchText);
			// Every edit of the search text runs the search again over the whole document, so the
			// match count and button states stay current.
			findText.TextChanged += async (s, e) => await Vm.FindInAllAsync();
			findBtn = new Button { Text = "Find" };
			// OneWayToSource: the button's actual height is written into the view model, not read
			// from it.
			findBtn.BindDataContext(c => c.Height, (FindAndReplaceViewModel m) => m.ButtonHeight, DualBindingMode.OneWayToSource);
			findBtn.BindDataContext(c => c.Enabled, (FindAndReplaceViewModel m) => m.MatchesExist);
			findBtn.Click += async (s, e) => await Vm.FindNextOrPreviousMatch();
			hitsLbl = new Label { Text = "" };
			hitsLbl.BindDataContext(c => c.Text, (FindAndReplaceViewModel m) => m.MatchCountText);
			replaceText = new TextArea {
				AcceptsReturn = false,
				AcceptsTab = true
			};
			replaceText.BindDataContext(c => c.AcceptsReturn, (FindAndReplaceViewModel m) => m.Multiline);
			replaceText.BindDataContext(c => c.Height, (FindAndReplaceViewModel m) => m.TextControlHeight);
			replaceText.BindDataContext(c => c.Text, (FindAndReplaceViewModel m) => m.ReplacementText);
			replaceBtn = new Button { Text = "Replace" };
			replaceBtn.Click += async (s, e) => await Vm.ReplaceAsync();
			replaceBtn.BindDataContext(c => c.Enabled, (FindAndReplaceViewModel m) => m.MatchesExistAndSearchTextNotEqualReplacementText);
			replaceAllChk = new CheckBox {
				Text = "Replace all",
			};
			replaceAllChk.BindDataContext(c => c.Checked, (FindAndReplaceViewModel m) => m.ReplaceAll);
			directionRadioButtonList = new RadioButtonList();
			directionRadioButtonList.Items.Add("Up");
			directionRadioButtonList.Items.Add("Down");
			directionRadioButtonList.Orientation = Orientation.Vertical;
			directionRadioButtonList.SelectedIndex = 0;
			// Index 0 is Up and 1 is Down, following the insertion order above, so reordering the
			// items changes what SearchDirection receives.
			directionRadioButtonList.SelectedIndexBinding.BindDataContext((FindAndReplaceViewModel m) => m.SearchDirection);

			matchWholeWordChk = new CheckBox { Text = "Match whole word" };
			matchWholeWordChk.BindDataContext(c => c.Checked, (FindAndReplaceViewModel m) => m.MatchWholeWord);
			// Whole-word matching can be toggled only while SearchWithoutRegex is true.
			matchWholeWordChk.BindDataContext(c => c.Enabled, (FindAndReplaceViewModel m) => m.SearchWithoutRegex);

			matchCaseChk = new CheckBox { Text = "Match case" };
			matchCaseChk.BindDataContext(c => c.Checked, (FindAndReplaceViewModel m) => m.MatchCase);

			multilineChk = new CheckBox { Text = "Multiline" };
			multilineChk.BindDataContext(c => c.Checked, (FindAndReplaceViewModel m) => m.Multiline);
			multilineChk.CheckedChanged += (s, e) => {
				var ml = multilineChk.Checked ?? false;
				findText.AcceptsReturn = ml;
				replaceText.AcceptsReturn = ml;
				// The window grows to 192 pixels tall for multiline input and shrinks to 147
				// otherwise.
				var newHeight = ml ? 192 : 147;
				// A zero width or height means the window has no size yet, so resizing is skipped.
				// An unchanged height also skips the assignment.
				if (ClientSize.Height != 0
				&& ClientSize.Width != 0
				&& ClientSize.Height != newHeight)
					ClientSize = new global::Eto.Drawing.Size(ClientSize.Width, newHeight);
			};
			useRadioButtonList = new RadioButtonList();
			useRadioButtonList.Items.Add("Text");
			useRadioButtonList.Items.Add("Regular expressions");
			useRadioButtonList.Orientation = Orientation.Vertical;
			useRadioButtonList.SelectedIndex = 0;
			// Index 0 selects plain text and index 1 selects regular expressions.
			useRadioButtonList.SelectedIndexBinding.BindDataContext((FindAndReplaceViewModel m) => m.TextOrRegex);


			Content = new TableLayout {
				Spacing = new global::Eto.Drawing.Size(5, 5),
				Padding = new global::Eto.Drawing.Padding(5, 5),
				Rows =
				{
					new TableRow(new TableCell(new Label { Text = "Find:", VerticalAlignment = VerticalAlignment.Center }), new TableCell(findText, true),new TableCell(new StackLayout {
						Spacing=5,
						Items={ findBtn, hitsLbl }, Orientation=Orientation.Horizontal, VerticalContentAlignment=VerticalAlignment.Center} , false)),
					new TableRow{Cells={ "Replace with:", replaceText, new StackLayout {
						Spacing=5,
						Items={ replaceBtn, replaceAllChk }, Orientation=Orientation.Horizontal, VerticalContentAlignment=VerticalAlignment.Center}}},
					new TableRow{Cells={ new StackLayout {
						Spacing=5,
						Items={ "Direction", directionRadioButtonList } },
						new StackLayout {
						Spacing=5,
						Items={ "Options", matchCaseChk, matchWholeWordChk, multilineChk } },
						new StackLayout {
						Spacing=5,
						Items={ "Use", useRadioButtonList } }}},
				}
			};
			// Pushing the button's bindings to their source when the window is shown sends
			// ButtonHeight to the view model once the button is laid out.
			Shown += (s, e) => findBtn.Bindings.Update(BindingUpdateMode.Source); //without this some bindings are not evaluated by OnShown (see https://github.com/picoe/Eto/issues/2560)
			// The first lambda adapts Ed.FindMatchesAsync to the view model's delegate, and the
			// other editor methods are passed as method groups.
			DataContext = new FindAndReplaceViewModel((ss, isRx, mc, db) => ed.FindMatchesAsync(ss, isRx, mc, db), ed.FindNextMatchAsync, ed.FindPreviousMatchAsync, ed.ReplaceFindMatchesAsync, ed.ReplaceFindMatchAsync, ed.ClearFindMatchesAsync);
		}



	}

}
