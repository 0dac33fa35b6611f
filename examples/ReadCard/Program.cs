/*
 * Reads one card number through Reader.Get_CardNo and prints the return code, the number and the
 * info text to the console.
 */
using System;
using System.Text;

namespace Dk_Reader.Examples
{
    public class Program
    {
        public static void Main()
        {
            System.Text.StringBuilder CardNo = new StringBuilder();
            System.Text.StringBuilder Info = new StringBuilder();

            int Ret = new Reader().Get_CardNo(ref CardNo, ref Info);
            Console.WriteLine("Ret: " + Ret + "  CardNo: " + CardNo + "  Info: " + Info);
        }
    }
}
