// Stand-in for the DevExtreme.AspNet.Data grid library (not served by the package registry): the load options a grid sends.
using System.Collections;
using DevExtreme.AspNet.Data;

namespace DevExtreme.AspNet.Data
{
    public class SortingInfo
    {
        public string Selector { get; set; }
        public bool Desc { get; set; }
    }

    public class DataSourceLoadOptionsBase
    {
        public int Skip { get; set; }
        public int Take { get; set; }
        public bool RequireTotalCount { get; set; }
        public SortingInfo[] Sort { get; set; }
        public IList Filter { get; set; }
        public string[] PrimaryKey { get; set; }
    }
}

namespace DevExtreme.AspNet.Mvc
{
    public class DataSourceLoadOptions : DataSourceLoadOptionsBase
    {
    }
}
