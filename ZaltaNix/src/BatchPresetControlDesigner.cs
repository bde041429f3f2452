/*
 * Design-time support for BatchPresetControl. After the base setup, it casts the component and
 * enables design mode on three of the control's inner controls, each under its given name. The
 * cast throws if the component is any other type.
 */
using Quarevel.Imaging;
using Quarevel.Misc;
using Quarevel.Settings;
using System.Windows.Forms;
using System.ComponentModel;
using Quarevel.Utils;
using Quarevel.Hdr;
using System.Drawing.Imaging;

namespace ZaltaNix {
    internal class BatchPresetControlDesigner : System.Windows.Forms.Design.ControlDesigner {

        public override void Initialize(IComponent comp) {

            base.Initialize(comp);
            BatchPresetControl BatchPresetCtrl = (BatchPresetControl)comp;
            EnableDesignMode(BatchPresetCtrl.ComboBoxFilterPresets, "ComboBoxFilterPresets");
            EnableDesignMode(BatchPresetCtrl.ComboBoxPresetsList, "ComboBoxPresets");
            EnableDesignMode(BatchPresetCtrl.LabelFilterPresets, "LabelFilterPresets");
        }
    }
}
