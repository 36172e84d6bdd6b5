/*
 * Declares how a collection id, with a stack of ints, yields a filter string.
 */
using System.Collections.Generic;

using QuabeNix.Foundation;

namespace QuabeNix.BriroTro
{
    interface IFilterCollectionReader
    {
        string GetCollectionFilter(int id, Stack<int> collectionStack);
    }
}
