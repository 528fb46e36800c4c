/*
 * Wraps a caller-supplied URL and appends the client identifier to it. Copy duplicates the stored
 * URL and then the base fields.
 */
using Galrinia.WebInterface.Helpers;

namespace Galrinia.WebInterface
{
    public class FspDispatchRequestArgs : RequestArgs 
    {
        private string _fspUrl;

        public FspDispatchRequestArgs(string fsp)
        {
            _fspUrl = fsp;
        }

        public override string RequestUrl
        {
            get { return string.Format("{0}&cli={1}", _fspUrl, this.Client); }
        }

        public override object Clone()
        {
            var clone = new FspDispatchRequestArgs(_fspUrl);
            clone.Copy(this);
            return clone;
        }

        public override void Copy(object obj)
        {
            var args = (FspDispatchRequestArgs)obj;
            _fspUrl = StringHelper.StringCopy(args._fspUrl);
            base.Copy(obj);
        }
    }
}
