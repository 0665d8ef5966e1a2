/*
 * Exposes a COM-registered entry point that turns a caller's NUL-padded character buffer into a
 * request string and passes it, with a function code, to a lazily created CFTMfile. The reply, or
 * a description of any exception, is then written back into the same buffer. Optional logging goes
 * through m_deb, which is also handed to the CFTMfile. A separate routine logs the executing
 * assembly's reference tree and reads the registry's open command for ftm.exe, reporting through
 * its return value whether one is registered.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using NFTMfile;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

namespace FTM17DLL
{
    /// <summary>
    /// Fixes the class's COM GUID so clients see the same identity each time.
    /// </summary>
    [Guid("43E6C424-7CA2-4b4c-B3CA-0962283782E4")]

    public class GenapixClass : IGenapix
    {

        /// <summary>
        /// Created on the first genapix call and reused by every later call on this instance, so
        /// any state it keeps carries over between requests.
        /// </summary>
        private NFTMfile.CFTMfile m_ftmFile;
        private StreamWriter m_deb;
        
        public GenapixClass()
        {
            m_deb = null;
        }

        public int genapix(int func, ref char[] buf, int buflen)
        {
            string str, res;
            int cnt;
            int rc = 0;
            res = "Unitialized";

            if (m_ftmFile == null)
            {
                if (m_deb != null)
                {
                    m_deb.Write("Initializing m_ftmFile ver. 2010\n");
                    m_deb.Flush();
                }
                m_ftmFile = new NFTMfile.CFTMfile();
                // Passes on this object's debug writer, null or not, before the first request
                // runs.
                m_ftmFile.m_deb = m_deb;
                m_ftmFile.m_FTM_ver = FTM_VER_ENUM.FTM2010_VER;
            }

            str = new string(buf);
            // The request ends at its first NUL: the caller pads its buffer with NULs, and what
            // follows them is not part of the request.
            str = str.Split('\0')[0];

            if (m_deb != null)
            {
                GenapiFunctionCodes f = (GenapiFunctionCodes)func;
                m_deb.Write("============\nInput: {0} {1}\n", f.ToString(), str);
                m_deb.Flush();
            }
            try
            {
                // Any exception from the request is caught below and turned into the reply text,
                // with return code 2.
                rc = (int)m_ftmFile.genapiX(func, str, out res);
            }
            catch (Exception e)
            {
                // Example: an IOException with message bad and no inner exception gives Type
                // System.IO.IOException, "bad" ().
                res = "Type " + e.GetType().ToString() + ", \"" + e.Message + "\" (" + (e.InnerException != null ? e.InnerException.ToString() : "") + ")";
                if (m_deb != null)
                {
                    m_deb.Write("Exception caught here is {0}\n", res);
                    m_deb.Flush();
                }
                rc = 2;
            }

            // The reply is copied into buf and the rest is padded with NULs. With buflen 8 and
            // reply OK, buf holds O, K and six NULs. A reply of 8 or more characters fills buf
            // with no NUL, and anything past buflen is cut.
            for (cnt = 0; cnt < buflen && cnt < res.Length; cnt++)
                buf[cnt] = res[cnt];
            for (; cnt < buflen; cnt++)
                buf[cnt] = '\0';

            if (m_deb != null)
                m_deb.Write("Output: " + res + "\n");

            return rc;
        }

        private static void AddText(FileStream fs, string value)
        {
            // GetBytes emits no byte-order mark even though the encoding is built with one, so
            // only the encoded text is written.
            byte[] info = new UTF8Encoding(true).GetBytes(value);
            fs.Write(info, 0, info.Length);
        }

        /// <summary>
        /// Logs asm, its loaded modules and, recursively, each referenced assembly, indenting one
        /// tab per depth level.
        /// </summary>
        public void dumpAssemblies(ref Assembly asm, ref StreamWriter m_deb, int depth)
        {
            int n;
            string prepend = "";
            for (n = 0; n < depth; n++)
                prepend += "\t";

            // This is a substring match: any assembly whose full name contains mscorlib, System or
            // Microsoft is skipped, together with all of its references.
            if (asm.FullName.Contains("mscorlib") || asm.FullName.Contains("System") || asm.FullName.Contains("Microsoft")) return;

            if (m_deb != null)
            {
                m_deb.Write(prepend + "Assembly {0}\n", asm.FullName);
                m_deb.Flush();
            }

            Module[] modules = asm.GetLoadedModules(true);
            foreach (var module in modules)
            {
                if (m_deb != null)
                    m_deb.Write(prepend + "Module {0}\n", module.FullyQualifiedName);

                string path = Path.GetDirectoryName(module.FullyQualifiedName);
                // The return ends the whole call, so references are not walked once a module lies
                // in a directory containing WINDOWS (case-sensitive) or the depth passes 10. An
                // assembly with no loaded modules never reaches this depth check.
                if (path.Contains("WINDOWS") || depth > 10) return;
            }

            AssemblyName[] references = asm.GetReferencedAssemblies();
            foreach (var nameref in references)
            {
                // A reference that can't be found or loaded is logged below, not thrown.
                Assembly asmref = null;
                try
                {
                    asmref = Assembly.Load(nameref.FullName);
                }
                catch (Exception)
                {
                }
                if (asmref != null)
                    dumpAssemblies(ref asmref, ref m_deb, depth + 1);
                else
                {
                    if (m_deb != null)
                    {
                        m_deb.Write(prepend + "Ref Assembly {0} failed to Load\n", nameref.FullName);
                        m_deb.Flush();
                    }
                }
            }
        }

        public Boolean loadFTMdlls()
        {
            Assembly asm = Assembly.GetExecutingAssembly();

            if (asm != null)
            {
                dumpAssemblies(ref asm, ref m_deb, 0);

                // Read the app's registry uri paths
                // HKEY_CLASSES_ROOT\applications\ftm.exe\shell\Open\Command
                // The file/folder path is embedded in the string

                Object value = Registry.GetValue("HKEY_CLASSES_ROOT\\applications\\ftm.exe\\shell\\Open\\Command", null, "");
                if (m_deb != null)
                {
                    if (value != null)
                        m_deb.Write("Object {0}\n", value.ToString());
                    else
                        m_deb.Write("Object is null\n");
                    m_deb.Flush();
                }

                // GetValue gives null when the key is missing and the empty default when the key
                // has no default value; either means ftm.exe is treated as not registered.
                if (value == null || value.ToString().Equals(""))
                    return false;

                // The command string holds the program's path, quoted when it has spaces, then its
                // arguments; only the path goes to the Path methods, which throw on quotes. Nothing
                // computed from here on is used, and only the return value carries any result.
                string command = value.ToString();
                // Example: "C:\Apps\ftm.exe" "%1" splits on quotes to C:\Apps\ftm.exe at index 1,
                // while C:\Apps\ftm.exe %1 splits on spaces to C:\Apps\ftm.exe.
                string program = command.StartsWith("\"") ? command.Split('"')[1] : command.Split(' ')[0];
                string root = Path.GetPathRoot(program);
                string directory = Path.GetDirectoryName(program);
                // Because directory is already rooted, Path.Combine returns it unchanged, for
                // example C:\Apps.
                string path = Path.Combine(root,directory);

                return true;
            }
            else
                return false;

        }
    }
}
