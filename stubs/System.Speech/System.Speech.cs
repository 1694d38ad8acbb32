// Stand-in for the framework's System.Speech, for the tests under Mono only, which has none: bare
// shells with its names, in an assembly of its name and public key, copied beside the test assembly
// so that the audio recorder's view model (which holds a recognizer) loads, and so that reflecting
// over the characterization editor's voice handlers (its JSON serializer looks through them) does
// not crash Mono. Nothing here recognizes speech; on Windows the framework's own assembly is loaded.
namespace System.Speech.Recognition
{
    public class SpeechRecognitionEngine { }
    public class RecognizedPhrase { }
}
