/*
 * Six modes numbered implicitly; Skip is 0, so it is the default value.
 */
namespace ZalriTra.KzdLib.KzTools
{
    public enum ProjectionMode
    {
        Skip,
        CreateNew,
        CreateNewBefore,
        CreateNewAfter,

        Merge,
        Batch,


    }


}
