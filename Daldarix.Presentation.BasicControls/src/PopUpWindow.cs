/*
 * Shows a borderless, transparent window beside a target element, displaying an object through a
 * data template keyed on the object's runtime type. The template comes from the argument or is
 * looked up from the target's resources. The window closes itself on losing activation unless it
 * owns other windows.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using Daldarix.Presentation.BasicControls.Helpers;
using Daldarix.Presentation.BasicControls.Multi;

namespace Daldarix.Presentation.BasicControls
{
	public class PopUpWindow : Window
	{
		static PopUpWindow()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(PopUpWindow), new FrameworkPropertyMetadata(typeof(PopUpWindow)));
		}

		#region Show Window

		public static void CreateAndShow(FrameworkElement targetElement, object dataContext, DataTemplate dataTemplate)
		{
			var popUp = new PopUpWindow
			{
				Content = dataContext,
				AllowsTransparency = true,
				WindowStyle = WindowStyle.None,
				SizeToContent = SizeToContent.WidthAndHeight
			};
			popUp.PositionAgainstElement(targetElement, PlacementMode.Right);
			var owner = targetElement.GetWindow();
			if (owner != null) { popUp.Owner = owner; }

			// Keyed on the runtime type; a null dataContext throws here.
			var key = new DataTemplateKey(dataContext.GetType());
			if (dataTemplate == null)
			{
				try
				{
					dataTemplate = targetElement.FindResource(key) as DataTemplate;
				}
				catch (System.Exception)
				{
					// A failed lookup leaves the window created but never shown.
					return;
				}
			}

			popUp.Deactivated += delegate (object sender, System.EventArgs args)
			{
				if (popUp.OwnedWindows.Count == 0)
				{
					popUp.Close();
				}
			};

			// Registering the template under the type key lets it apply implicitly to Content.
			popUp.Resources.Add(key, dataTemplate);
			popUp.Show();
		}
		#endregion
	}
}
