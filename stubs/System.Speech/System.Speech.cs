// Stand-in for the framework's System.Speech, for the tests under Mono only, which has none: a bare
// shell with its name and public key, copied beside the test assembly so that the audio recorder's
// view model (which holds a recognizer) loads and its rules on samples can run. Nothing here
// recognizes speech; on Windows the framework's own assembly is loaded instead.
namespace System.Speech.Recognition
{
    public class SpeechRecognitionEngine { }
}
