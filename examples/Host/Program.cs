// Example host: does the host program's part and no more. Each line of standard input is a call,
// the function's name and then its arguments, separated by tabs; what the function returns is
// printed on one line.
using System;
using System.Linq;
using System.Reflection;
using Apex.Integration.Client;
using AscentFunctions;

namespace Host
{
    internal static class Program
    {
        // SketchClient's SaveSketch and ExitApp play the sketch program's user.
        private static readonly Type[] Classes =
        {
            typeof(DynamoDBClass), typeof(ApexSketchIntegrationClass), typeof(ApexSupportClass), typeof(SketchClient)
        };

        private static void Main()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var parts = line.Split('\t');
                try
                {
                    var method = Classes.Select(c => c.GetMethod(parts[0], BindingFlags.Public | BindingFlags.Static))
                        .FirstOrDefault(m => m != null);
                    if (method == null)
                        throw new MissingMethodException("No function " + parts[0]);

                    var arguments = method.GetParameters()
                        .Select((p, i) => Argument(i + 1 < parts.Length ? parts[i + 1] : null, p.ParameterType))
                        .ToArray();
                    var result = method.Invoke(null, arguments);
                    if (method.ReturnType != typeof(void))
                        Console.WriteLine(result);
                }
                catch (TargetInvocationException e)
                {
                    Console.WriteLine(e.InnerException.Message);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }
        }

        private static object Argument(string text, Type type)
        {
            if (text == null || text == "null")
                return null;
            if (type == typeof(int))
                return int.Parse(text);
            if (type == typeof(uint))
                return uint.Parse(text);
            if (type == typeof(IntPtr))
                return new IntPtr(long.Parse(text));
            return text;
        }
    }
}
