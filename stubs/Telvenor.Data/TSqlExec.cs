// Stand-in for the outside Telvenor data framework: one command of an ordered command list.
using Telvenor.Model.General;

namespace Telvenor.Data
{
    public class TSqlExec
    {
        /// <summary>SQL Server dialect SQL; its parameters are bound from Item and earlier SqlOut values.</summary>
        public string Command { get; set; }

        public IModelCoreBase Item { get; set; }

        /// <summary>The same model as Item, under the name the builders read it by.</summary>
        public IModelCoreBase ModelInfo { get => Item; set => Item = value; }

        /// <summary>When set, the row's Id is published as @OutParamName to the commands after this one.</summary>
        public TSqlOutParams SqlOut { get; set; }
    }

    public class TSqlOutParams
    {
        public string OutParamName { get; set; }
    }
}
