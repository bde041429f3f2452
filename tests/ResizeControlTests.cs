/*
 * Checks ResizeControl's list of target sizes and how the choice is kept through RegistryAccess
 * and a static custom-size handler. Those settings outlive a single test, so the fixture captures
 * them on construction and restores them in Dispose. The tests cover the option texts for
 * landscape and portrait photos, asking the handler for a custom size and storing it, and falling
 * back to the original size when a stored custom choice has no size.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using Quarevel.Misc;
using Xunit;
using ZaltaNix;

public class ResizeControlTests : IDisposable
{
    private readonly int index = RegistryAccess.ResizeSizeSelectedIndex;
    private readonly Size custom = RegistryAccess.ResizeSizeCustomSize;
    private readonly ResizeControl.GetResizeDialogSizeHandler handler = ResizeControl.CustomResizeHandler;

    public void Dispose()
    {
        RegistryAccess.ResizeSizeSelectedIndex = index;
        RegistryAccess.ResizeSizeCustomSize = custom;
        ResizeControl.CustomResizeHandler = handler;
    }

    /// <summary>
    /// Returns the first ComboBox among the direct children, or null.
    /// </summary>
    private static ComboBox Sizes(ResizeControl control)
    {
        foreach (Control c in control.Controls)
            if (c is ComboBox)
                return (ComboBox)c;
        return null;
    }

    [Fact]
    public void FormatTextForSizeFillsTheOptionsAndRestoresTheStoredChoice()
    {
        RegistryAccess.ResizeSizeSelectedIndex = 2;
        RegistryAccess.ResizeSizeCustomSize = Size.Empty;
        ResizeControl control = new ResizeControl("photo.jpg");
        control.FormatTextForSize(new Size(3000, 2000));
        ComboBox sizes = Sizes(control);
        // Worked example for 3000 x 2000: half is 1500 x 1000, and scaling the longer side to 1024
        // gives 2000 * 1024 / 3000 = 682.67, shown as 682; scaling it to 800 gives 533. The stored
        // index 2 selects the 1024 option.
        Assert.Equal(new object[] { "Original size (3000 x 2000)", "Half size (1500 x 1000)", "Low resolution (1024 x 682)",
                                    "Low resolution (800 x 533)", "Custom size..." }, sizes.Items.Cast<object>().ToArray());
        Assert.Equal(new Size(1024, 682), control.SizeToResizeTo);

        // A portrait photo takes the fixed sizes on its longer side.
        control.FormatTextForSize(new Size(2000, 3000));
        Assert.Equal("Low resolution (682 x 1024)", sizes.Items[2]);

        // Selecting an option stores its index at once; for the portrait photo half size is 1000 x
        // 1500.
        sizes.SelectedIndex = 1;
        Assert.Equal(1, RegistryAccess.ResizeSizeSelectedIndex);
        Assert.Equal(new Size(1000, 1500), control.SizeToResizeTo);
    }

    [Fact]
    public void ChoosingCustomAsksTheHandlerAndStoresItsSize()
    {
        RegistryAccess.ResizeSizeSelectedIndex = 0;
        Size asked = Size.Empty;
        ResizeControl.CustomResizeHandler = (size, file) => { asked = size; return new Size(640, 480); };
        ResizeControl control = new ResizeControl("photo.jpg");
        bool requested = false;
        control.CustomSizeRequested += delegate { requested = true; };
        control.FormatTextForSize(new Size(3000, 2000));
        // Index 4 is the last option, Custom size...; the handler receives the original size, and
        // its answer becomes the target, the option text and the stored custom size.
        Sizes(control).SelectedIndex = 4;

        Assert.True(requested);
        Assert.Equal(new Size(3000, 2000), asked);
        Assert.Equal(new Size(640, 480), control.SizeToResizeTo);
        Assert.Equal("Custom size (640 x 480)", Sizes(control).Items[4]);
        Assert.Equal(new Size(640, 480), RegistryAccess.ResizeSizeCustomSize);

        // A new control shows the stored custom choice without asking again.
        ResizeControl.CustomResizeHandler = (size, file) => { throw new InvalidOperationException(); };
        // The handler now throws, so a passing test shows that the stored size is used without a
        // new request.
        ResizeControl next = new ResizeControl();
        next.FormatTextForSize(new Size(3000, 2000));
        Assert.Equal(4, Sizes(next).SelectedIndex);
        Assert.Equal(new Size(640, 480), next.SizeToResizeTo);
    }

    [Fact]
    public void AStoredCustomChoiceWithoutASizeFallsBackToTheOriginal()
    {
        // Index 4 with an empty stored size has nothing to show, so the control selects index 0
        // and the original 800 x 600.
        RegistryAccess.ResizeSizeSelectedIndex = 4;
        RegistryAccess.ResizeSizeCustomSize = Size.Empty;
        ResizeControl control = new ResizeControl();
        control.FormatTextForSize(new Size(800, 600));
        Assert.Equal(0, Sizes(control).SelectedIndex);
        Assert.Equal(new Size(800, 600), control.SizeToResizeTo);
    }
}
