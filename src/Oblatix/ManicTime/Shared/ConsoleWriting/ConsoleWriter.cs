namespace Oblatix.ManicTime.Shared.ConsoleWriting;

/// <summary>
/// Writes plain console lines, or through <see cref="Output"/> when one is set (--json).
/// </summary>
public static class ConsoleWriter
{
    public static IConsoleWriterOutput? Output { get; set; }

    public static void Info(string message)
    {
        Write(ConsoleWriterEntryType.Info, message);
    }

    public static void Error(string message)
    {
        Write(ConsoleWriterEntryType.Error, message);
    }

    private static void Write(ConsoleWriterEntryType entryType, string message)
    {
        if (Output != null)
        {
            Output.Write(entryType, message, ConsoleLineEnding.NewLine);
        }
        else if (entryType == ConsoleWriterEntryType.Error)
        {
            Console.Error.WriteLine(message);
        }
        else
        {
            Console.WriteLine(message);
        }
    }
}
