namespace SE.FXM.BinaryGenerator.Example
{
    using System;
    using System.IO;

    /// <summary>Turns an XML configuration file into the device file: CONFIG.xml OUT.bin.</summary>
    public static class Program
    {
        /// <summary>Writes OUT.bin and returns 0, or prints the error, writes nothing and returns 1.</summary>
        /// <param name="args">The configuration file and the file to write</param>
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: dotnet run --project example -- CONFIG.xml OUT.bin");
                return 2;
            }

            var xml = File.ReadAllText(args[0]);
            if (!new FxmBinGenerator().GenerateBinary(xml, out var binary, out var error))
            {
                Console.Error.WriteLine("The configuration was refused: " + error);
                return 1;
            }

            File.WriteAllBytes(args[1], binary);
            Console.WriteLine("Wrote " + binary.Length + " bytes to " + args[1]);
            return 0;
        }
    }
}
