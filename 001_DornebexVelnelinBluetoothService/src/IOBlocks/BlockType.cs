/*
 * Lists the message kinds whose integer value leads each block shown here.
 */
namespace Dornebex.Velnelin.BluetoothServices.IOBlocks
{
    /// <summary>
    /// Members are cast straight to long when written, so reordering or inserting members changes
    /// the numbers on the wire; Unknown is 0.
    /// </summary>
    public enum BlockType
    {
        Unknown,
        StartSendFile,
        StartSendFileResult,
        SendFileChunk,
        SendFileChunkResult,
        EndSendFile,
        EndSendFileResult,
        Abort,
        Ping,
        CheckSendFileAllowed,
        SendFileAllowedStatus,
        ListConcepts,
        ListConceptsResult,
        SelectConcept,
        RestoreListConceptsResult
    }
}
