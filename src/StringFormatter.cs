/*
 * Expands format strings in which %...% marks an argument or a function call, copying other text
 * unchanged. After %, a digit selects an argument by zero-based number and a second % writes a
 * percent sign. Anything else is a function name looked up in the FunctionDescriptor table,
 * optionally followed by parenthesized arguments, quoted strings, numbers and nested calls. The
 * Read methods share a cursor passed by reference plus the format and argument fields that Format
 * sets, so an instance serves one Format call at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Genesis.Localization
{
    public sealed class StringFormatter : IStringFormatter
    {
        private static readonly HashSet<Char> digits = new HashSet<Char>("0123456789".ToCharArray());
        private static readonly HashSet<Char> space = new HashSet<Char>(" \t\r\n".ToCharArray());

        private Hashtable funcs;
        private StringBuilder sb;
        private String format;
        private Object[] args;
        private Int32 argsCount;

        #region Construction

        public StringFormatter(Hashtable funcs)
        {
            this.funcs = funcs;
        }

        #endregion

        #region Methods

        private Object ReadArgument(ref Int32 i, Int32 initialValue, String finish)
        {
            var argNumber = ReadNumber(ref i, initialValue, finish);
            // Numbers past the last argument throw ArgumentOutOfRangeException; numbering starts
            // at zero.
            if (argNumber >= argsCount)
                throw new ArgumentOutOfRangeException(
                      String.Format("Номер аргумента вне границ диапазона: {0}", argNumber));
            return args[argNumber];
        }

        private String ReadIdent(ref Int32 i, Char initialValue, String finish)
        {
            var ident = new StringBuilder(initialValue.ToString());
            char c;
            while (!finish.Contains(c = format[++i]))
            {
                ident.Append(c);
            }

            // TrimEnd with an empty array trims trailing whitespace, so "Upper (" yields "Upper".
            return ident.ToString().TrimEnd(new Char[0]);
        }

        private Object ReadFunction(ref Int32 i, Char initialValue, String finish)
        {
            Char c = initialValue;
            var funcName = ReadIdent(ref i, c, "(%");
            // Lookup uses the table's comparer, which in LocalizationPackage ignores case; an
            // unknown name throws KeyNotFoundException.
            var fd = funcs[funcName] as FunctionDescriptor;
            if (fd == null)
                throw new KeyNotFoundException(
                      String.Format("Функция форматирования не найдена: {0}", funcName));

            c = format[i];
            Object[] funcArgs;
            // Without parentheses the function gets null as its argument array.
            if (c == '(')
                funcArgs = ReadMethodParameters(ref i, c, ")");
            else
                funcArgs = null;

            var result = fd.Invoke(funcArgs);
            // After the call the cursor moves one past the next finish character; Format steps
            // back with i-- for this reason.
            c = format[i++];
            while (!finish.Contains(c))
                c = format[i++];

            return result;
        }

        private Object[] ReadMethodParameters(ref Int32 i, Char initialValue, String finish)
        {
            var prms = new List<Object>();
            char c;
            while (!finish.Contains(c = format[++i]))
            {
                // Spaces, tabs and line breaks before each parameter are skipped.
                while (space.Contains(c))
                {
                    c = format[++i];
                }

                // Inside the parentheses, "%0" is argument 0, quoted text is a string, a leading
                // digit starts an Int32 literal, and anything else is a nested function call.
                if (c == '%')
                {
                    prms.Add(ReadArgument(ref i, 0, ",)"));
                }
                else if (c == '\"')
                {
                    prms.Add(ReadString(ref i, null, ",)"));
                }
                else if (digits.Contains(c))
                {
                    prms.Add(ReadNumber(ref i, c - '0', ",)"));
                }
                else
                {
                    prms.Add(ReadFunction(ref i, c, ",)"));
                }

                if (format[i] == ')')
                    break;
            }

            return prms.ToArray();
        }

        private Int32 ReadNumber(ref Int32 i, Int32 initialValue, String finish)
        {
            var n = initialValue;
            var inDigits = true;
            Char c;
            do
            {
                // Digits are accumulated until the first non-digit; for example, "%12%" starts at
                // 1 and reads 2 to give 12, then any further text up to a finish character is
                // skipped, leaving the cursor on that character.
                c = format[++i];
                if (inDigits)
                {
                    if (digits.Contains(c))
                        n = n * 10 + (c - '0');
                    else
                        inDigits = false;
                }
            }
            while (!finish.Contains(c));

            return n;
        }

        /// <summary>
        /// Inside the quotes every character is text, and a doubled quote adds one quote. After the
        /// closing quote, text up to a finish character is skipped.
        /// </summary>
        private String ReadString(ref Int32 i, String initialValue, String finish)
        {
            var str = new StringBuilder(initialValue);
            char c;
            do
            {
                c = format[++i];
                if (c == '\"')
                {
                    c = format[++i];
                    if (c == '\"')
                    {
                        str.Append(c);
                    }
                    else
                    {
                        while (!finish.Contains(c))
                            c = format[++i];
                        break;
                    }
                }
                else
                {
                    str.Append(c);
                }
            }
            while (true);
            return str.ToString();
        }

        public String Format(String format, params Object[] args)
        {
            Int32 len = format.Length;
            sb = new StringBuilder(len);
            this.format = format;
            this.args = args;
            argsCount = args.Length;

            Char c;
            for (Int32 i = 0; i < len; i++)
            {
                c = format[i];
                if (c == '%')
                {
                    i++;
                    while (i < len && space.Contains(c = format[i]))
                    {
                        i++;
                    }

                    // "%%" and "% %" write one percent sign, and so does a lone % at the end,
                    // since c still holds it.
                    if (c == '%')
                    {
                        sb.Append(c);
                    }
                    else if (digits.Contains(c))
                    {
                        // Example: "%1%" with args {"a", "b"} appends "b"; ReadArgument leaves i
                        // on the closing %, which the loop then steps past.
                        sb.Append(ReadArgument(ref i, c - '0', "%"));
                    }
                    else
                    {
                        // Example: "%Upper(%0)%" with args {"abc"} reads the name Upper and a
                        // parameter list holding argument 0, calls Upper("abc") and appends "ABC".
                        sb.Append(ReadFunction(ref i, c, "%"));
                        // ReadFunction leaves i one past the closing %, so stepping back keeps the
                        // next character from being skipped.
                        i--;
                    }
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        #endregion
    }
}
