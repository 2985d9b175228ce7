using System.Text;
using Newtonsoft.Json;

namespace Oblatix.ManicTime.Shared.ConsoleWriting;

public class JsonSerializedConsoleWriterOutput : IConsoleWriterOutput
{
    private readonly object _syncRoot = new();
    private readonly StringBuilder _continueOutputBuffer = new();

    public void Write(ConsoleWriterEntryType entryType, string entry, ConsoleLineEnding lineEnding)
    {
        lock (_syncRoot)
        {
            if (entryType != ConsoleWriterEntryType.Info && entryType != ConsoleWriterEntryType.Error)
                return;

            _continueOutputBuffer.Append(entry);
            switch (lineEnding)
            {
                case ConsoleLineEnding.NewLine:
                    Console.WriteLine(JsonConvert.SerializeObject(new
                    {
                        entryType = entryType.ToString(),
                        entry = _continueOutputBuffer.ToString()
                    }));
                    _continueOutputBuffer.Clear();
                    break;
                case ConsoleLineEnding.None:
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(lineEnding), lineEnding, null);
            }
        }
    }
}
