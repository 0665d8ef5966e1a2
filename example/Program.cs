// Example host: does the host program's part, creating GenapixClass and sending it the requests
// read from standard input, one a line: a GenapiFunctionCodes name, then the request.
using System;
using FTM17DLL;
using NFTMfile;

namespace Example
{
    class Program
    {
        static void Main()
        {
            IGenapix genapix = new GenapixClass();
            Console.WriteLine("loadFTMdlls: {0}", genapix.loadFTMdlls());

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Split(new[] { ' ' }, 2);
                GenapiFunctionCodes code;
                if (!Enum.TryParse(words[0], out code) || !Enum.IsDefined(typeof(GenapiFunctionCodes), code))
                {
                    Console.WriteLine("unknown code {0}", words[0]);
                    continue;
                }
                string request = words.Length > 1 ? words[1] : "";
                char[] buf = new char[32768];
                request.CopyTo(0, buf, 0, request.Length);
                int rc = genapix.genapix((int)code, ref buf, buf.Length);
                Console.WriteLine("{0} {1} {2}", code, rc, (GenapiReturnCode)rc);
                Console.WriteLine(new string(buf).Split('\0')[0]);
            }
        }
    }
}
