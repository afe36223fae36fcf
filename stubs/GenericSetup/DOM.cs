// Stand-in for the GenericSetup framework's DOM types, which the pages share with .NET.
namespace GenericSetup.DOM
{
    /// <summary>
    /// A control of a page.
    /// </summary>
    public interface IDOMBase
    {
    }

    /// <summary>
    /// A checkbox of a page.
    /// </summary>
    public class DOMCheckBox : IDOMBase
    {
        public bool Checked { get; set; }
    }
}
