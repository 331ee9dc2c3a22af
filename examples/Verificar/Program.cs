/*
 * Every argument is turned into a full path, all paths go to one smart verification together, and
 * the per-file results are printed: the file's kind and signature count, then each signature's
 * format, signer, CA and its five verdicts with their short texts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Org.Melrotor.MisaTo.API_verificacion;
using Org.Melrotor.MisaTo.API_verificacion.Common;

namespace Verificar
{
    /// <summary>
    /// Verifies the files given on the command line in smart mode and prints, for each file, its
    /// kind and the verdict of each signature found for it.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("Uso: Verificar.exe fichero [fichero ...]");
                // Exit code 2 marks a usage error; otherwise 0 is returned whatever the verdicts
                // say.
                return 2;
            }
            List<string> paths = new List<string>();
            foreach (string a in args)
            {
                // Relative arguments are resolved against the current working directory.
                paths.Add(Path.GetFullPath(a));
            }
            Verification v = new Verification();
            VerificationResult r = v.DoSmartVerification(paths.ToArray());
            foreach (KeyValuePair<string, VerificationResultFile> f in r.fileResults)
            {
                // data.Count is the number of signatures found, so a file with no signatures
                // prints 0 and has no detail lines below it.
                Console.WriteLine("{0}: {1}, {2} firma(s)", f.Key, f.Value.type, f.Value.data.Count);
                foreach (DatosVerificacion d in f.Value.data)
                {
                    Console.WriteLine("  formato: {0}; firmante: {1}; CA: {2}", d.textFormat, d.textName, d.textCA);
                    Console.WriteLine("  confianza: {0} ({1})", d.gradoConfianza.estado, d.gradoConfianza.textShort);
                    Console.WriteLine("  revocacion: {0} ({1})", d.gradoRevocacion.estado, d.gradoRevocacion.textShort);
                    Console.WriteLine("  integridad: {0} ({1})", d.gradoIntegridad.estado, d.gradoIntegridad.textShort);
                    Console.WriteLine("  correspondencia: {0} ({1})", d.gradoCorrespondencia.estado, d.gradoCorrespondencia.textShort);
                    Console.WriteLine("  general: {0} ({1})", d.gradoGeneral.estado, d.gradoGeneral.textShort);
                }
            }
            return 0;
        }
    }
}
