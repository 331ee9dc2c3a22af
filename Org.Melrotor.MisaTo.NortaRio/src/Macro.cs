/*
 * Parses text containing ${NAME,arg,...} placeholders into an ordered list of literal and macro
 * fragments, then rebuilds the text in ToString. import appends to the instance's fragment list,
 * so repeated calls extend the same template. In ToString, each macro is expanded by the Solver
 * given to setSolver, except CS. CS is handled here as a conditional separator: it emits a line
 * break or spaces only if the macro before it produced text, and it swallows the line breaks
 * around itself. When no solver is set, other macros produce nothing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Org.Melrotor.MisaTo.NortaRio {
    public class Macro {

        #region Elements

        public class Fragment {
        }

        public class StringFrag : Fragment {
            internal string cad;
            public StringFrag(string cad) {
                this.cad = cad;
            }
        }

        public class Element : Fragment {
            public string name;
            public List<Parameter> parameters = new List<Parameter>();

            public Element(string name) {
                this.name = name;
            }
        }

        /// <summary>
        /// Holds one macro argument as either an int or an unquoted, unescaped string. Check isInt
        /// or isString before calling the casting getters, because a wrong cast throws.
        /// </summary>
        public class Parameter {
            private object value;

            public object getValue() {
                return value;
            }

            public int getValueAsInt() {
                return (int)value;
            }

            public string getValueAsString() {
                return (string)value;
            }

            public bool isInt() {
                return value is int;
            }

            public bool isString() {
                return value is string;
            }

            /// <summary>
            /// A quoted argument becomes a string and an all-digit argument becomes an int.
            /// Anything else returns null. A number outside the int range fails TryParse, so it is
            /// dropped too, and later arguments shift down one position.
            /// </summary>
            public static Parameter Create(object value) {
                object _value = null;
                string cad;
                int val;
                if (value is string) {
                    cad = ((string)value);
                    if (cad.Length >= 2 && cad[0] == '"' && cad[cad.Length - 1] == '"') {
                        _value = EscapeSlash(cad.Substring(1, cad.Length - 2));
                    } else if (getRegexIsNumber().IsMatch(cad) && int.TryParse(cad, out val)) {
                        _value = val;
                    }
                }
                if (_value == null) {
                    return null;
                } else {
                    return new Parameter() { value = _value };
                }
            }

            /// <summary>
            /// A backslash takes the next char: \n, \t and \r become control chars and \\ becomes
            /// one backslash. Any other char, such as a quote, is kept literally. A lone trailing
            /// backslash is dropped.
            /// </summary>
            protected static string EscapeSlash(string p) {
                StringBuilder sb = new StringBuilder();
                bool skip = false;
                foreach (char s in p.ToCharArray()) {
                    if (skip) {
                        switch(s) {
                            case '\\': sb.Append('\\'); break;
                            case 'n' : sb.Append('\n'); break;
                            case 't' : sb.Append('\t'); break;
                            case 'r' : sb.Append('\r'); break;
                            default : sb.Append(s); break;
                        }
                        skip = false;
                    } else if (s == '\\') {
                        skip = true;
                    } else {
                        sb.Append(s);
                    }
                }
                return sb.ToString();
            }

        }

        #endregion  Elements

        #region RegEx
        private static Regex regexWholeMacro;
        private static Regex regexIsNumber;

        /// <summary>
        /// The name is a letter or underscore followed by at least one letter, digit or underscore,
        /// so it is two or more chars, matched case-insensitively. Zero or more ",arg" items
        /// follow, each quoted (allowing \") or a signed integer, and then a closing brace. Group 2
        /// keeps one capture per argument.
        /// </summary>
        private static Regex getRegexWholeMacro() {
            if (regexWholeMacro == null) {
                regexWholeMacro = new Regex(@"^([A-Z_](?:[A-Z0-9_]+))(?:,((""(?:(?:[\\]"")|(?:[^""]))*"")|([-]?[0-9]+)))*[}]", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.ECMAScript | RegexOptions.CultureInvariant);
            }
            return regexWholeMacro;
        }

        private static Regex getRegexIsNumber() {
            if (regexIsNumber == null) {
                regexIsNumber = new Regex("^([-]?[0-9]+)$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.ECMAScript | RegexOptions.CultureInvariant);
            }
            return regexIsNumber;
        }

        #endregion RegEx

        #region Importing

        List<Fragment> fragments = new List<Fragment>();

        /// <summary>
        /// lastPos marks the start of text not yet stored and pos is where the next "${" search
        /// begins. For example, A${X1,"b",2}C yields the literal "A", the element X1 with arguments
        /// "b" and 2, and the literal "C".
        /// </summary>
        public void import(string string2Expand) {
            int lastPos = 0;
            int pos = 0;
            int nextPos = -1;
            while (true) {
                // With fewer than two chars left, "${" cannot fit, so the search is skipped.
                if (pos < string2Expand.Length - 1) {
                    nextPos = string2Expand.IndexOf("${", pos);
                } else {
                    nextPos = -1;
                }
                if (nextPos == -1) {
                    if (lastPos >= string2Expand.Length) {
                        break;
                    }
                    string cad = string2Expand.Substring(lastPos);
                    fragments.Add(new StringFrag(cad));
                    break;
                }
                nextPos += 2;
                Regex regex = getRegexWholeMacro();
                string after = string2Expand.Substring(nextPos);
                Match match = regex.Match(after);
                // The text after this "${" does not form a macro. The search resumes past it while
                // lastPos stays put, so the "${" remains in the next literal.
                if (match.Groups[0].Captures.Count == 0) {
                    pos = nextPos;
                    continue;
                }
                // nextPos points past "${", so the literal before it is nextPos - lastPos - 2
                // chars long. It is stored only if that length is positive.
                if (nextPos > lastPos + 2) {
                    string cad = string2Expand.Substring(lastPos, nextPos - lastPos - 2);
                    fragments.Add(new StringFrag(cad));
                }
                Element element = new Element(match.Groups[1].Captures[0].Value);
                foreach (Capture capture in match.Groups[2].Captures) {
                    Parameter p = Parameter.Create(capture.Value);
                    if (p != null) {
                        element.parameters.Add(p);
                    }
                }
                // The match length includes the closing brace, so the next literal starts right
                // after it.
                lastPos = nextPos + match.Groups[0].Captures[0].Value.Length;
                pos = lastPos;
                fragments.Add(element);
            }
        }

        #endregion Importing

        #region Solving

        /// <summary>
        /// Implementations append the expansion to sb. They receive the preceding fragment, or null
        /// for the first one, and may set skipNextLine to make the next literal drop one leading
        /// line break.
        /// </summary>
        public interface Solver {
            void SolveMacro(Macro m, Fragment fragment, StringBuilder sb, Fragment previosFragment, ref bool skipNextLine);
        }

        protected Solver sv;
        /// <summary>
        /// When true, a CS with no positive first argument separates with spaces instead of a line
        /// break.
        /// </summary>
        protected bool conditionalSeparatorMode;

        public void setSolver(Solver sv) {
            this.sv = sv;
        }

        public void setConditionalSeparatorMode(bool conditionalSeparatorMode) {
            this.conditionalSeparatorMode = conditionalSeparatorMode;
        }

        /// <summary>
        /// Walks the fragments once while threading three values. skipNextLine makes the next
        /// literal lose one leading line break. skipped counts how many leading chars of the latest
        /// literal were not appended. lastWasEmpty records whether the latest macro added no text.
        /// </summary>
        public override string ToString() {
            StringBuilder sb = new StringBuilder();
            bool skipNextLine = false;
            bool lastWasEmpty = false;
            int skipped = 0;
            for (int i = 0; i < fragments.Count; i++) {
                Fragment fragment = fragments[i];
                if (fragment is StringFrag) {
                    skipped = 0;
                    addStringFrag(sb, (StringFrag)fragment, skipNextLine, ref skipped);
                    skipNextLine = false;
                } else if (fragment is Element) {
                    skipNextLine = false;
                    int pos = sb.Length;
                    Element ele = (Element)fragment;
                    string name = ele.name;
                    if (name == "CS") {//CS
                        doConditionalSeparator(ele, sb, i > 0 ? fragments[i - 1] : null, skipped, lastWasEmpty, ref skipNextLine);
                    } else if (sv != null) {
                        sv.SolveMacro(this, fragment, sb, i == 0 ? null : fragments[i - 1], ref skipNextLine);
                    }
                    // A CS that removes a trailing break and re-adds one leaves the length
                    // unchanged, so it counts as empty here.
                    lastWasEmpty = (sb.Length == pos);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Example: for ${A}\r\n${CS}\r\n${B} where A gives "a" and B gives "b", the break after
        /// "a" is removed, "\r\n" is appended, and the break after CS is skipped, giving "a\r\nb".
        /// If A gives nothing, the result is just "b".
        /// </summary>
        private void doConditionalSeparator(Element e, StringBuilder sb, Fragment fragment, int skipped, bool lastMacroWasEmpty, ref bool skipNextLine) {
            bool showMultilineSpace;
            if (fragment is StringFrag) {
                string cad = ((StringFrag)fragment).cad;
                int l = 0;
                int pos = cad.Length - 1;
                // The comparisons with skipped prevent removing chars that addStringFrag never
                // appended. For a literal "\r\n" skipped entirely, skipped is 2 and nothing is
                // removed.
                if (pos >= skipped) {
                    if (cad[pos] == '\n') {
                        l++;
                        pos--;
                    }
                }
                if (pos >= skipped) {
                    if (cad[pos] == '\r') {
                        l++;
                    }
                }
                sb.Remove(sb.Length - l, l);
            }
            showMultilineSpace = false;
            if (e.parameters.Count >= 1 && e.parameters[0].isInt() && e.parameters[0].getValueAsInt() > 0) {
                showMultilineSpace = true;
            }
            // The separator appears only when the macro before it wrote something.
            if (!lastMacroWasEmpty) {
                if (!showMultilineSpace && conditionalSeparatorMode) {
                    //No queremos saltos de pagina, cuando el macro fuese a saltar, por ello ponemos espacios en blanco
                    sb.Append("       ");
                } else {
                    sb.Append("\r\n");
                }
            }
            // Makes the literal after CS drop its leading line break.
            skipNextLine = true;
        }

        /// <summary>
        /// After a CS, drops one leading CRLF or LF. A fragment made only of that break adds
        /// nothing, and skipped then counts the whole fragment.
        /// </summary>
        private void addStringFrag(StringBuilder sb, StringFrag stringFrag, bool skipNextLine, ref int skipped) {
            string cad = stringFrag.cad;
            int nPos = 0;
            if (skipNextLine) {
                if (cad.Length > 0) {
                    if (cad[0] == '\r') {
                        nPos++;
                    }
                }
                if (cad.Length > nPos) {
                    if (cad[nPos] == '\n') {
                        nPos++;
                    }
                }
                if (cad.Length == nPos) {
                    skipped = nPos;
                    return;
                }
                if (nPos > 0) {
                    sb.Append(cad.Substring(nPos));
                } else {
                    sb.Append(cad);
                }
            } else {
                sb.Append(cad);
            }
            skipped = nPos;
        }

        #endregion Solving
    }
}
