// Stand-in for the Flash Player ActiveX control (AxShockwaveFlashObjects.AxShockwaveFlash), a renderer
// that has no COM and no package here. It renders nothing: it shows the path of its Movie as its text,
// so that a look at the window tells which movie is playing.
using System.ComponentModel;
using System.Windows.Forms;

namespace AxShockwaveFlashObjects
{
    public class AxShockwaveFlash : Label, ISupportInitialize
    {
        public AxHost.State OcxState { set; get; }

        public string Movie
        {
            set { Text = value; }
            get { return Text; }
        }

        public void Play()
        {
        }

        public void Stop()
        {
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }
}
