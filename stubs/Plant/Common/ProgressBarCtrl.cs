// Stand-in for the plant application's modeless progress window: a caption and a bar stepped by
// the caller.
using System.Windows.Forms;

namespace Autodesk.ZenlaTro.Common
{
    public class ProgressBarCtrl : Form
    {
        private readonly ProgressBar m_bar = new ProgressBar { Dock = DockStyle.Bottom };
        private readonly Label m_text = new Label { Dock = DockStyle.Fill };

        public ProgressBarCtrl()
        {
            ClientSize = new System.Drawing.Size(320, 60);
            ShowInTaskbar = false;
            Controls.Add(m_text);
            Controls.Add(m_bar);
        }

        public void BeginProgress(int minimum, int maximum)
        {
            m_bar.Minimum = minimum;
            m_bar.Maximum = maximum;
            m_bar.Value = minimum;
        }

        public void ProgressStepTo(int step)
        {
            m_bar.Value = System.Math.Max(m_bar.Minimum, System.Math.Min(m_bar.Maximum, step));
        }

        public void SetText(string text)
        {
            m_text.Text = text;
        }
    }
}
