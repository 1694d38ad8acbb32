// Stand-in for the framework's System.Speech, for the tests under Mono only. Mono has no
// System.Speech, and reflecting over a class with a method that names one of its types (the
// characterization editor's voice handlers, which its JSON serializer looks through) crashes
// Mono. These are bare shells with the framework's names, in an assembly of its name and public
// key, copied beside the test assembly; nothing here recognizes speech. On Windows the
// framework's own assembly is loaded instead.
namespace System.Speech.Recognition
{
    public class RecognizedPhrase { }
}
