/*
 * Carries the data raised with Connexion events: a motion sample of translation and rotation
 * values with a period and a stop flag, a named view command, or an action id. The nested
 * ActionBase hierarchy models an action tree of root, node and leaf entries, each with an id and a
 * localized label. Only leaves bind a WPF RoutedCommand and its parameter. All properties are set
 * once in the constructors and have private setters, so instances are read-only to consumers.
 */
using System;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Interaction.Connexion
{
    
  public class ConnexionMotionEventArgs : EventArgs
  {
    public ConnexionMotionEventArgs(Int3 translationXyz, Int3 rotationXyz, int period, bool motionStopped)
    {
      this.TranslationXyz = translationXyz;
      this.RotationXyz = rotationXyz;
      this.Period = period;
      this.MotionStopped = motionStopped;
    }

    public Int3 TranslationXyz { get; private set; }
    public Int3 RotationXyz { get; private set; }
    public int Period { get; private set; }
    public bool MotionStopped { get; private set; }
  }

  public class ConnexionViewCommandEventArgs : EventArgs
  {
    /// <summary>
    /// None is the first member and so the default value of a ViewCommand field that was never
    /// assigned.
    /// </summary>
    public enum ViewCommand
    {
      None,
      Fit,
      Top,
      Left,
      Right,
      Front,
      Back,
      Iso1,
      Iso2
    }

    public ConnexionViewCommandEventArgs(ViewCommand command)
    {
      Command = command;
    }

    public ViewCommand Command { get; private set; }
  }

  public class ConnexionActionEventArgs : EventArgs
  {
    public class ActionBase
    {
      public ActionBase(string id, string localizedLabel)
      {
        Id = id;
        LocalizedLabel = localizedLabel;
      }

      public string Id { get; private set; }
      public string LocalizedLabel { get; private set; }
    }

    public class ActionRoot : ActionBase
    {
      public ActionRoot(string id, string localizedLabel) : base(id, localizedLabel)
      {
      }
    }

    public class ActionNode : ActionBase
    {
      public ActionNode(string id, string localizedLabel) : base(id, localizedLabel)
      {
      }
    }

    public class ActionLeaf : ActionBase
    {
      public ActionLeaf(string id, string localizedLabel, string localizedDescription,
                        System.Windows.Input.RoutedCommand command, object parameter) :
                          base(id, localizedLabel)
      {
        LocalizedDescription = localizedDescription;
        Command = command;
        Parameter = parameter;
      }

      public string LocalizedDescription { get; private set; }
      public object Parameter { get; private set; }
      public System.Windows.Input.RoutedCommand Command { get; private set; }
    }

    /// <summary>
    /// Only the id string is carried, not an ActionBase instance.
    /// </summary>
    public ConnexionActionEventArgs(string id)
    {
      Id = id;
    }

    public string Id { get; private set; }
  }
}
