using System;
using System.Collections.Generic;
using System.Data;

namespace time.track.logic
{
    /// <summary>
    /// Database access of the service; its members are in the partial files DbMethods.&lt;area&gt;.cs.
    /// </summary>
    public partial class DbMethods
    {
        private readonly Logic _logic;

        public DbMethods(Logic logic)
        {
            _logic = logic;
        }
    }
}
