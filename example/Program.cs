// Does the COM client's part: creates BarcodeMain, calls Main(Path, PrinterNm) and prints what it returns.
using System;
using Barcode_MadbekotDll;

class Program
{
    static void Main(string[] args)
    {
        Console.WriteLine(new BarcodeMain().Main(args[0], args[1]));
    }
}
