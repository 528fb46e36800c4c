/*
 * Two StatReport subclasses each store one query parameter and build their report URL from the
 * base URL.
 */
namespace Galrinia.Report
{
  public  class FeaturePagesReport:StatReport
    {
        public override string ReportUrl
        {
            get
            {
                // A null base URL becomes an empty string.
                return (base.ReportUrl ?? "");
            }
        }
        public FeaturePagesReport(string pages)
        {
            Parameters["pages"] = pages;
        }
    }
    public class FeatureClickReport : StatReport
    {
        public override string ReportUrl
        {
            get
            {
                // A null base URL yields just the path, since string concatenation treats null as
                // empty.
                return (base.ReportUrl + "ecom_mobile/ubfeatureclick");
            }
        }
        public FeatureClickReport(string mid)
        {
            Parameters["mid"] = mid;
        }
    }
}
