using System;
using System.ComponentModel;
using System.Windows.Forms;

using Quarevel.Misc;


namespace ZaltaNix
{
	public class ScaleAwarePanel : System.Windows.Forms.UserControl
	{
		private System.ComponentModel.Container components = null;

        public event QuarevelEvents.ControlScaledHandler ControlScaled;

		public ScaleAwarePanel()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}


        protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
        {
            float xScale = 1;
            float yScale = 1;
            // Skipped at zero size, where the ratio would divide by zero, and in the designer.
            if (this.Width != 0 & this.Height != 0 && !this.DesignMode)
            {
                xScale = (float)width / Width;
                yScale = (float)height / Height;

                // Raised when either axis changes by more than 0.0001. For example, 200x100 to
                // 300x100 raises 1.5 and 1, and to 300x150 raises 1.5 and 1.5.
                if (Math.Abs(1d - xScale) > 0.0001 || Math.Abs(1d - yScale) > 0.0001)
                    this.OnControlScaled(new ControlScaledEventArgs(xScale, yScale));
            }
            // Handlers run before this, so they still see the old Width and Height.
            base.SetBoundsCore(x, y, width, height, specified);
        }

        protected void OnControlScaled(ControlScaledEventArgs args)
        {
            if( this.ControlScaled != null )
                this.ControlScaled( this, args );
        }

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion
	}
}
