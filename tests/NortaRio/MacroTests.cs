/*
 * Checks template expansion with a solver that writes NAME elements from a string parameter and an
 * int parameter.
 */
using System.Text;
using Org.Melrotor.MisaTo.NortaRio;
using Xunit;

namespace Security.Tests.NortaRio
{
    public class MacroTests
    {
        class Solver : Macro.Solver
        {
            public void SolveMacro(Macro m, Macro.Fragment fragment, StringBuilder sb, Macro.Fragment previous, ref bool skipNextLine)
            {
                // Elements with other names, such as EMPTY, write nothing.
                Macro.Element e = (Macro.Element)fragment;
                if (e.name == "NAME")
                    sb.Append(e.parameters[0].getValueAsString() + e.parameters[1].getValueAsInt());
            }
        }

        static string Expand(string template)
        {
            Macro m = new Macro();
            m.setSolver(new Solver());
            m.import(template);
            return m.ToString();
        }

        [Fact]
        public void TemplateIsExpandedAndSeparatorFollowsOnlyText()
        {
            // In these expected outputs, each CS line becomes a CRLF only when text was written
            // before it, so none appears after EMPTY. The newline after each CS line is not
            // copied.
            Assert.Equal("Firma: Ana 3\r\nfin", Expand("Firma: ${NAME,\"Ana \",3}\n${CS}\nfin"));
            Assert.Equal("Firma: fin", Expand("Firma: ${EMPTY}\n${CS}\nfin"));
            Assert.Equal("Firma: Ana 3\r\n\r\nfin", Expand("Firma: ${NAME,\"Ana \",3}\n${CS}\n${CS}\nfin"));
        }
    }
}
