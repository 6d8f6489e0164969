// Stand-in for IDAutomation's FontEncoder, a vendor DLL that no registry serves; the vendor's
// IDAutomation.NetAssembly.dll can take this assembly's place. Only the member that BarcodeMain
// calls is here.
using System.Text;

namespace IDAutomation.NetAssembly
{
    public class FontEncoder
    {
        // Returns the text that a Code 128 barcode font draws for the data, in code set B: the start
        // symbol, one symbol per character, the check symbol and the stop symbol. BarcodeMain passes
        // ReturnType 0 and ApplyTilde false, the only ones done here.
        public string Code128(string DataToEncode, int ReturnType, bool ApplyTilde)
        {
            StringBuilder Res = new StringBuilder().Append(Symbol(104));
            int Sum = 104;
            for (int i = 0; i < DataToEncode.Length; i++)
            {
                int Value = DataToEncode[i] - 32;
                Res.Append(Symbol(Value));
                Sum += Value * (i + 1);
            }
            return Res.Append(Symbol(Sum % 103)).Append(Symbol(106)).ToString();
        }

        // The font's character for a symbol value.
        private static char Symbol(int Value)
        {
            if (Value == 0)
                return (char)194;
            return (char)(Value <= 94 ? 32 + Value : 100 + Value);
        }
    }
}
