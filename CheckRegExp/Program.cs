/*
 * Checks whether the first argument matches the regex pattern in the second, then prints and
 * returns the result as the exit code.
 */
using System;
using System.Text.RegularExpressions;

namespace CheckRegExp
{
    class CheckRegExp
    {
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("No valid arguments, return 0");
                return 0;
            }

            int ret = -1;

            try
            {
                // 1 means a match and -1 means no match.
                ret = Regex.IsMatch(args[0], args[1]) ? 1 : -1;
            }
            catch (Exception ex)
            {
                // -2 marks a thrown error, such as an invalid pattern.
                ret = -2;
                Console.WriteLine("An exception has occured: " + ex.Message);
            }
            Console.WriteLine("return {0}", ret);
            return ret;
        }
    }
}
