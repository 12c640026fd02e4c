/*
 * Holds an internal norm name and turns it into the label shown to the user.
 */
using DomainEntities;
namespace PQSmart.ViewObjects
{
    public class ViewReportNorm
    {
        private string normNameInternal = "";
        public string NormNameInternal { get { return normNameInternal; } }

        public ViewReportNorm(string normNameInternal)
        {
            this.normNameInternal = normNameInternal;
        }


        /// <summary>
        /// Three internal names map to fixed labels or app text; the match is exact and
        /// case-sensitive, so "FOL_2014_230V_35KV" shows "FoL 230V-35kV" while any other name is
        /// returned unchanged.
        /// </summary>
        public override string ToString()
        {
            if (normNameInternal.Equals("EIFS 2011 UNDER 1KV"))
            {
                return "EIFS 2013 <1kV";
            }
            else if(normNameInternal.Equals("USER_DEFINED"))
            {
                return AppTexts_PQSmart.USER_DEFINED_SETTINGS_NO_REPORTS;
            }
            else if (normNameInternal.Equals("FOL_2014_230V_35KV"))
            {
                return "FoL 230V-35kV";
            }
            else
            {
                return normNameInternal;
            }
        }
    }
}
