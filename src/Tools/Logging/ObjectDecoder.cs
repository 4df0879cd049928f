using System;

namespace SetupRST.Tools.Logging
{
    public class ObjectDecoder
    {
        public string Decode(object value)
        {
            throw new NotImplementedException("issue 3");
        }
    }
}
