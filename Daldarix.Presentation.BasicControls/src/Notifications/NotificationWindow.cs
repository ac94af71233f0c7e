/*
 * Shows a WPF notification dialog whose buttons, message texts, hyperlink, icon, result and help
 * topic are dependency properties, so the XAML can bind to them. Setting NotificationButtons runs
 * a change callback that marks a Yes or Ok button as default and a No or Cancel button as cancel,
 * so Enter and Escape answer the dialog. Button_Click turns the clicked button's Tag into
 * NotificationResult and closes the window, so callers read NotificationResult after it closes.
 * The Help command opens an online help page chosen by the current UI culture and TopicID.
 */
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Help;
using Daldarix.Common.Interfaces.UI;
using Daldarix.LocalizationResources;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Daldarix.Presentation.BasicControls.Notifications
{
  /// <summary>Interaction logic for NotificationWindow.xaml</summary>
  public partial class NotificationWindow : WindowBase
  {
    /// <summary>
    /// OkCancel is the default value, and the change callback runs only when the value changes, so
    /// a window that keeps this default gets no IsDefault or IsCancel settings from the callback.
    /// </summary>
    public static readonly DependencyProperty NotificationButtonsProperty = DependencyProperty.Register("NotificationButtons", typeof(NotificationButtons), typeof(NotificationWindow), new FrameworkPropertyMetadata(NotificationButtons.OkCancel, OnNotificationButtonsChanged));
    public static readonly DependencyProperty MessageProperty = DependencyProperty.Register("Message", typeof(string), typeof(NotificationWindow), new PropertyMetadata(""));
    public static readonly DependencyProperty Message2Property = DependencyProperty.Register("Message2", typeof(string), typeof(NotificationWindow), new PropertyMetadata(""));

    public static readonly DependencyProperty HyperlinkTextProperty = DependencyProperty.Register("HyperlinkText", typeof(string), typeof(NotificationWindow), new PropertyMetadata(""));
    public static readonly DependencyProperty HyperlinkLinkProperty = DependencyProperty.Register("HyperlinkLink", typeof(string), typeof(NotificationWindow), new PropertyMetadata(""));

    /// <summary>
    /// Starts as None; Button_Click is the only place in this class that sets it, so closing the
    /// window another way leaves None unless a caller set it.
    /// </summary>
    public static readonly DependencyProperty NotificationResultProperty = DependencyProperty.Register("NotificationResult", typeof(NotificationResult), typeof(NotificationWindow), new PropertyMetadata(NotificationResult.None));
    public static readonly DependencyProperty NotificationIconProperty = DependencyProperty.Register("NotificationIcon", typeof(NotificationIcon), typeof(NotificationWindow), new PropertyMetadata(NotificationIcon.Information));
    public static readonly DependencyProperty TopicIDProperty = DependencyProperty.Register("TopicID", typeof(TopicIds), typeof(NotificationWindow), new PropertyMetadata(default(TopicIds)));

    /// <summary> Maps culture info to the language name that should be used in a help url </summary>
    public static ReadOnlyDictionary<CultureInfo, string> HelpLanguageNames { get; } = new ReadOnlyDictionary<CultureInfo, string>(new Dictionary<CultureInfo, string> {
      { new CultureInfo("en-US"), "English" },
      { new CultureInfo("cs-CZ"), "Czech" },
      { new CultureInfo("es-ES"), "Spanish" },
      { new CultureInfo("fr-FR"), "French" },
      { new CultureInfo("it-IT"), "Italian" },
      { new CultureInfo("ja-JP"), "Japanese" },
      { new CultureInfo("ko-KR"), "Korean" },
      { new CultureInfo("pl-PL"), "Polish" },
      { new CultureInfo("ru-RU"), "Russian" },
      { new CultureInfo("tr-TR"), "Turkish" },
      { new CultureInfo("de-DE"), "German" },
      { new CultureInfo("zh-CN"), "Chinese-simplified" },
      { new CultureInfo("zh-TW"), "Chinese" },
      { new CultureInfo("pt-BR"), "Portuguese-brazilian" },
    });

    /// <summary>Handle changes to the NotificationButtons dependency property</summary>
    private static void OnNotificationButtonsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      // When NotificationButtons get set, OnNotificationButtonsChanged will set the IsDefault and IsCancel
      NotificationWindow window = d as NotificationWindow;
      // The callback is registered only for this type, but the cast guards any other
      // DependencyObject by doing nothing.
      if (window == null)
      {
        return;
      }
      // The checks are separate ifs on one value, so at most one branch matches; each branch only
      // sets flags to true and none clears a flag set for an earlier value.
      if (window.NotificationButtons == NotificationButtons.Ok)
      {
        window.okButton.IsDefault = true;
      }
      if (window.NotificationButtons == NotificationButtons.OkCancel)
      {
        window.okButton.IsDefault = true;
        window.cancelButton.IsCancel = true;
      }
      if (window.NotificationButtons == NotificationButtons.YesNo)
      {
        window.yesButton.IsDefault = true;
        window.noButton.IsCancel = true;
      }
      if (window.NotificationButtons == NotificationButtons.YesCancel)
      {
        window.yesButton.IsDefault = true;
        window.cancelButton.IsCancel = true;
      }
      // Cancel is set as IsCancel here, so Escape answers Cancel when a Cancel button is
      // shown.
      if (window.NotificationButtons == NotificationButtons.YesNoCancel)
      {
        window.yesButton.IsDefault = true;
        window.cancelButton.IsCancel = true;
      }
      // Both "all" variants get the same default and cancel buttons as YesNoCancel.
      if (window.NotificationButtons == NotificationButtons.Yes2AllNo2AllCancel || window.NotificationButtons == NotificationButtons.YesAllNoAllCancel)
      {
        window.yesButton.IsDefault = true;
        window.cancelButton.IsCancel = true;
      }
    }

    public NotificationWindow()
    {
      InitializeComponent();

      // Focus is set once the visual tree exists, picking okButton when it is visible and
      // yesButton otherwise.
      Loaded += (s, e) =>
      {
        // Need to set keyboard focus to a control in the window, else key presses won't activate it
        // this should be the button with IsDefault set to true
        // Put the window into focus so the buttons are enabled.
        Keyboard.Focus(this.okButton.IsVisible ? this.okButton : this.yesButton);
        Focus();
        InvalidateVisual();
      };

      // ApplicationCommands.Help carries the F1 key gesture, so F1 reaches ExecuteHelp whenever
      // CanExecute allows it.
      CommandBindings.Add(new CommandBinding(ApplicationCommands.Help, ExecuteHelp, CanExecute));
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
      // The Tag is parsed case-insensitively, so a Tag of "cancel" matches a member named Cancel;
      // a Tag that names no member makes Enum.Parse throw, and the sender must be a Button with a
      // non-null Tag.
      this.NotificationResult = (NotificationResult)Enum.Parse(typeof(NotificationResult), (sender as Button).Tag.ToString(), true);
      // The result is stored before Close so it is already set when closing code reads it.
      this.Close();
    }

    public NotificationButtons NotificationButtons
    {
      get { return (NotificationButtons)GetValue(NotificationButtonsProperty); }
      set { SetValue(NotificationButtonsProperty, value); }
    }

    public string Message
    {
      get { return (string)GetValue(MessageProperty); }
      set { SetValue(MessageProperty, value); }
    }

    public string Message2
    {
      get { return (string)GetValue(Message2Property); }
      set { SetValue(Message2Property, value); }
    }

    public string HyperlinkText
    {
      get { return (string)GetValue(HyperlinkTextProperty); }
      set { SetValue(HyperlinkTextProperty, value); }
    }

    public string HyperlinkLink
    {
      get { return (string)GetValue(HyperlinkLinkProperty); }
      set { SetValue(HyperlinkLinkProperty, value); }
    }

    public NotificationResult NotificationResult
    {
      get { return (NotificationResult)GetValue(NotificationResultProperty); }
      set { SetValue(NotificationResultProperty, value); }
    }

    public NotificationIcon NotificationIcon
    {
      get { return (NotificationIcon)GetValue(NotificationIconProperty); }
      set { SetValue(NotificationIconProperty, value); }
    }

    public TopicIds TopicID
    {
      get { return (TopicIds)GetValue(TopicIDProperty); }
      set { SetValue(TopicIDProperty, value); }
    }

    /// <summary>Get the name of the provided language that is used in the help portal filter so we can open the help in the correct language</summary>
    public static string GetLanguageNameForHelp(CultureInfo cultureInfo)
    {
      string languageName;
      // Lookup uses CultureInfo equality on the full culture, so "en-GB" or the neutral "en" are
      // not found and fall back to English with an error logged.
      if (!HelpLanguageNames.TryGetValue(cultureInfo, out languageName))
      {
        languageName = "English";
        Log.Error($"Couldn't determine tutorial URL for culture ({cultureInfo})! Falling back to {languageName}.");
      }
      return languageName;
    }

    private void ExecuteHelp(object sender, ExecutedRoutedEventArgs args)
    {
      // The query combines the release year, the language name for the current UI culture and the
      // numeric TopicID; a null parent is passed to ShowHelp.
      System.Windows.Forms.Help.ShowHelp(null, $"http://help.solidworks.com/Help.aspx?V={ ProductVersionUtil.SolidworksReleaseYear }&L={ GetLanguageNameForHelp(CultureInfo.CurrentUICulture) }&P=10&I={(int)TopicID}");
    }

    private void CanExecute(object sender, CanExecuteRoutedEventArgs args)
    {
      // Help is disabled only for the PluginHome topic; every other TopicID, including the
      // default, enables it.
      args.CanExecute = TopicID != TopicIds.PluginHome;
    }
  }
}
