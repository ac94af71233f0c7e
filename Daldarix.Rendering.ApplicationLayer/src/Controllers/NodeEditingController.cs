/*
 * Builds a popup for editing one or more nodes and places it at the mouse pointer over the element
 * that opened it. The content is the node itself when there is exactly one, or otherwise the whole
 * list. Its template selector is looked up in a resource dictionary, and the main window's command
 * bindings are copied onto the popup.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Daldarix.Presentation.BasicControls;
using Daldarix.UI.Main;

namespace Daldarix.Rendering.ApplicationLayer.Controllers
{
   public class NodeEditingController
   {
      private const string NODE_PROPERTIES_VIEW_TEMPLATES_URI = @"/Daldarix.UI;Component/NodeProperties/NodePropertiesViewTemplates.xaml";
      private const string NODE_PROPERTIES_TEMPLATE_SELECTOR_KEY = "NodePropertiesTemplateSelector";

      public static NodeEditingPopup CreateNodeEditingPopup(FrameworkElement sender, string title, IList nodes)
         {
            // With zero or several nodes the list itself becomes the content, so the template
            // selector sees a collection rather than a single node.
            object theObject = nodes.Count == 1 ? nodes[0] : nodes;

            var parentWindow = Window.GetWindow(sender);

            var viewDictionary = new ResourceDictionary()
                                    {
                                       Source = new Uri(NODE_PROPERTIES_VIEW_TEMPLATES_URI, UriKind.Relative)
                                    };
            // Stays null when the dictionary has no entry under the key, or when that entry is not
            // a DataTemplateSelector, so the popup then has no selector.
            DataTemplateSelector templateSelector = null;
            if (viewDictionary.Contains(NODE_PROPERTIES_TEMPLATE_SELECTOR_KEY))
            {
               templateSelector = viewDictionary[NODE_PROPERTIES_TEMPLATE_SELECTOR_KEY] as DataTemplateSelector;
            }

            // A null or empty title becomes a single space. Height NaN lets the popup size to its
            // content up to the 480 cap, and the vertical offset of -12 raises it 12 units above
            // the pointer.
            var editor = new NodeEditingPopup
                            {
                               Title = string.IsNullOrEmpty(title) ? " " : title,
                               Content = theObject,
                               ContentTemplateSelector = templateSelector,
                               Placement = PlacementMode.MousePoint,
                               PlacementTarget = sender,
                               VerticalOffset = -12,
                               ParentWindow = parentWindow,
                               Height = double.NaN,
                               MaxHeight = 480,
                               MinWidth = 320,
                               MaxWidth = 800,
                               Padding = new Thickness(12)
                            };

            // Copy our parent's bindings so ctrl-z works.
            if (Application.Current.MainWindow != null)
            {
               editor.CommandBindings.AddRange(Application.Current.MainWindow.CommandBindings);
            }

            return editor;
         }
   }
}
