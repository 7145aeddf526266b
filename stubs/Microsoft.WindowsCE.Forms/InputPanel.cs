// Stand-in for the Pocket PC's Microsoft.WindowsCE.Forms, which this machine lacks: the soft input
// panel, which a desktop has not got; Enabled only says whether it would be shown.
namespace Microsoft.WindowsCE.Forms
{
    public class InputPanel : System.ComponentModel.Component
    {
        public bool Enabled { get; set; }
    }
}
