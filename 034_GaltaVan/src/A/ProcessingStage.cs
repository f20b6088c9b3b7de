/*
 * Nine sequential stages numbered zero through eight.
 */
namespace A
{
    internal enum ProcessingStage
    {
        Stage0 = 0, Stage1, Stage2, Stage3, Stage4, Stage5, Stage6, Stage7, Stage8
    }
}
