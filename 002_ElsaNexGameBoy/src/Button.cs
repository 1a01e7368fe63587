using ElsaNex.Core;

namespace ElsaNex.GameBoy
{
    /// <summary>
    /// One button of the pad. The high nibble of Mask is the row P1 selects, the low nibble the
    /// button's bit in that row.
    /// </summary>
    public class Button : IControl
    {
        public IController Controller { get; private set; }

        public int Mask { get; private set; }

        public string Name { get; private set; }

        public Button(IController Controller, int Mask, string Name)
        {
            this.Controller = Controller;
            this.Mask = Mask;
            this.Name = Name;
        }
    }
}
