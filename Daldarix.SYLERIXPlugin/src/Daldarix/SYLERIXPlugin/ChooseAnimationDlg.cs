using System;
using System.Drawing;
using System.Windows.Forms;
using Daldarix.LocalizationResources.SldWorksPlugInResources;

namespace Daldarix.SYLERIXPlugin
{
  /// <summary>
  /// Lets the user pick the motion study to play before the document is sent, or none. The add-in's
  /// study names (<see cref="SwAddin.motionStudyNames"/>) are offered after the "none" entry; on OK the
  /// choice is written to <see cref="SwAddin.selectedMotionStudyFromDialog"/>.
  /// </summary>
  public class ChooseAnimationDlg : Form
  {
    private readonly SwAddin userAddin;
    private readonly ComboBox motionStudyComboBox;

    public ChooseAnimationDlg(SwAddin addin)
    {
      userAddin = addin;

      motionStudyComboBox = new ComboBox
      {
        DropDownStyle = ComboBoxStyle.DropDownList,
        Location = new Point(12, 12),
        Width = 236
      };
      motionStudyComboBox.Items.Add(SldWorksPlugInResources.CAD_None_ComboBox);
      foreach (string name in userAddin.motionStudyNames)
      {
        motionStudyComboBox.Items.Add(name);
      }
      // The first study is preselected; "none" only when there is no study.
      motionStudyComboBox.SelectedIndex = motionStudyComboBox.Items.Count > 1 ? 1 : 0;

      var okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(92, 44) };
      okButton.Click += OkButton_Click;
      var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(173, 44) };

      Controls.Add(motionStudyComboBox);
      Controls.Add(okButton);
      Controls.Add(cancelButton);
      AcceptButton = okButton;
      CancelButton = cancelButton;
      ClientSize = new Size(260, 79);
      FormBorderStyle = FormBorderStyle.FixedDialog;
      MaximizeBox = false;
      MinimizeBox = false;
      ShowInTaskbar = false;
      StartPosition = FormStartPosition.CenterScreen;
    }

    private void OkButton_Click(object sender, EventArgs e)
    {
      userAddin.selectedMotionStudyFromDialog = (string)motionStudyComboBox.SelectedItem;
    }
  }
}
