namespace TELNELIN.Core.Domain;

// The stamp is told to what it already knows about the file it is reading; the two constants are the gate, and
// `Load` says what to do about the answer.
public interface IFormatStamped
{
    /// <summary>
    /// Holds the format the file was written with, read before the data is interpreted.
    /// </summary>
    int Format { get; set; }

    /// <summary>
    /// This build's format, which is compared against Format on load.
    /// </summary>
    int CurrentFormat { get; }

}
