/*
 * Keeps a map from tutorial names to WPF elements and draws a highlight adorner over one mapped
 * element at a time. Setting the attached TutorialName property to a non-empty string registers
 * the element under that name, and setting it to null or empty removes every name pointing at it.
 * HighlightElement looks an element up by name, removes any earlier adorner and adds a new one.
 * FlashElementHighlight acts only while such an adorner exists. Instance lazily creates one shared
 * controller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using Daldarix.Presentation.BasicControls.Adorners;
using Application = System.Windows.Application;

namespace Daldarix.Presentation.BasicControls.Tutorial
{
	public class TutorialController : DependencyObject, ITutorialController
	{
		private static TutorialController _singleton;

		/// <summary>
		/// Values are stored as object, but only FrameworkElements are added. Registering a name
		/// again replaces the earlier element.
		/// </summary>
		private readonly Dictionary<string, object> registeredControls = new Dictionary<string, object>();

		private TutorialViewModel currentTutorial;

		private FrameworkElement currentlyHighlightedElement;

		private HighlightAdorner highlightAdorner;
		
		public static readonly DependencyProperty TutorialNameProperty =
			DependencyProperty.RegisterAttached("TutorialName", typeof(string),
			typeof(TutorialController),
			new FrameworkPropertyMetadata(TutorialNameChanged));

		public static TutorialController Instance
		{
			get
			{
				if (_singleton == null)
				{
					_singleton = new TutorialController();
				}
				return _singleton;
			}
		}

		public TutorialController()
		{

		}

		public static void SetTutorialName(FrameworkElement element, string value)
		{
			element.SetValue(TutorialNameProperty, value);
		}

		public static string GetTutorialName(FrameworkElement element)
		{
			return (string)element.GetValue(TutorialNameProperty);
		}

		private static void TutorialNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (Instance == null)
			{
				return;
			}
			var element = d as FrameworkElement;
			var newName = e.NewValue as string;
			if (element != null && !string.IsNullOrEmpty(newName))
			{
				Instance.RegisterFrameworkElement(newName, element);
				// When the element unloads, clearing the property re-enters this method with a
				// null value, which takes the unregister branch below.
				element.Unloaded += (a, b) => SetTutorialName(element, null);
			}
			else
			{
				// Also reached when d is not a FrameworkElement; element is then null and no entry
				// matches, so nothing is removed.
				Instance.UnregisterFrameworkElement(element);
			}
		}

		private void RegisterFrameworkElement(string name, FrameworkElement element)
		{
			if (registeredControls.ContainsKey(name))
			{
				registeredControls.Remove(name);
			}
			registeredControls.Add(name, element);
		}

		private void UnregisterFrameworkElement(FrameworkElement element)
		{
			// ToList copies the matching keys first, so the dictionary is not modified while it is
			// being enumerated.
			foreach (var name in registeredControls.Where(pair => pair.Value == element).Select(pair => pair.Key).ToList())
			{
				registeredControls.Remove(name);
			}
		}

		private FrameworkElement GetElementNamed(string elementName)
		{
			try
			{
				// A missing name leaves element null. A null name makes TryGetValue throw, and the
				// catch also turns that into null.
				registeredControls.TryGetValue(elementName, out object element);
				return element as FrameworkElement;
			}
			catch (Exception)
			{
			}
			return null;
		}

		public void BeginTutorial(TutorialViewModel tutorial)
		{
			currentTutorial = tutorial;
		}

		public void HighlightElement(string elementName)
		{
			var element = GetElementNamed(elementName);
			// Asking again for the element already highlighted keeps its current adorner instead
			// of rebuilding it.
			if (element == null || element == currentlyHighlightedElement)
			{
				return;
			}

			ClearElementHighlight();

			var layer = AdornerLayer.GetAdornerLayer(element);
			highlightAdorner = new HighlightAdorner(element);

			layer.Add(highlightAdorner);

			currentlyHighlightedElement = element;
		}

		public void ClearElementHighlight()
		{
			if (currentlyHighlightedElement != null)
			{
				var layer = AdornerLayer.GetAdornerLayer(currentlyHighlightedElement);
				layer?.Remove(highlightAdorner);
				currentlyHighlightedElement = null;
				highlightAdorner = null;
			}
		}

		/// <summary>
		/// Scales the adorner to twice its size on both axes over 250 ms, and AutoReverse brings it
		/// back. FillBehavior.Stop drops the animated value at the end. The property paths expect
		/// the adorner's RenderTransform to be a ScaleTransform.
		/// </summary>
		public void FlashElementHighlight()
		{
			if (highlightAdorner != null)
			{
				Storyboard storyboard = new Storyboard();
				var scaleXAnimation = new DoubleAnimation(2, TimeSpan.FromMilliseconds(250), FillBehavior.Stop);
				Storyboard.SetTarget(scaleXAnimation, highlightAdorner);
				Storyboard.SetTargetProperty(scaleXAnimation, new PropertyPath("(UIElement.RenderTransform).(ScaleTransform.ScaleX)"));

				storyboard.Children.Add(scaleXAnimation);

				var scaleYAnimation = new DoubleAnimation(2, TimeSpan.FromMilliseconds(250), FillBehavior.Stop);
				Storyboard.SetTarget(scaleYAnimation, highlightAdorner);
				Storyboard.SetTargetProperty(scaleYAnimation, new PropertyPath("(UIElement.RenderTransform).(ScaleTransform.ScaleY)"));
				storyboard.Children.Add(scaleYAnimation);

				storyboard.AutoReverse = true;
				storyboard.Begin();
			}
		}
	}
}
