// Stand-in for the DevExtreme.AspNet.Data grid library (not served by the package registry): the page of rows a grid receives.
using System.Collections;

namespace DevExtreme.AspNet.Data.ResponseModel;

public class LoadResult
{
    public IEnumerable data { get; set; }
    public int totalCount { get; set; } = -1;
}
