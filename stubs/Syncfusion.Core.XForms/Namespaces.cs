// Stand-in for the Syncfusion.XForms.Border namespace of Syncfusion.Core.XForms, which the app imports and uses nothing from.
namespace Syncfusion.XForms.Border
{
    internal class SfBorder
    {
    }
}
