/*
 * Wraps native TLL license calls and maps their numeric results onto
 * TllConstants.LicenseValidateStatus values. VerifyLicense chains two license checks, then may
 * reclassify an invalid result. InitializeTLL folds every failed initialization into one error
 * status. The private helpers convert a PCLString pointer with Module1.vi, pass it to a
 * fulfillment-id call and return that call's raw result.
 */
using System;
using TLLConnectionWrapper;
using pcl_os;

namespace TLLConnectionWrapper
{
    public class TLLWrapper
    {
        /// <summary>
        /// VerifyLicense compares this with true; while it holds its initial true value, an
        /// LVS_INVALID outcome is reported as LVS_NO_LIC.
        /// </summary>
        bool _isOnlyBasicLicActive = true;
        public TLLWrapper()
        {
            
        }

        public virtual TllConstants.LicenseValidateStatus VerifyLicense()
        {
            bool isOnlyBasicLicActive = true;
            TllConstants.LicenseValidateStatus lvStatus = (TllConstants.LicenseValidateStatus)(TllConstants.LicenseEnumVals.LVS_INVALID);

            // The second check runs only when this one does not return LVS_VALID, and its result
            // fully replaces the first.
            lvStatus = VerifyCaltermLicense();
            if (TllConstants.LicenseValidateStatus.LVS_VALID != lvStatus)
            {
                lvStatus = VerifyINSITELicense();
            }
            if (isOnlyBasicLicActive == _isOnlyBasicLicActive)
            {
                
                if (TllConstants.LicenseValidateStatus.LVS_INVALID == lvStatus)
                {
                    lvStatus = (TllConstants.LicenseValidateStatus)(TllConstants.LicenseEnumVals.LVS_NO_LIC);
                }
            }

            return lvStatus;
        }

        public virtual unsafe TllConstants.LicenseValidateStatus InitializeTLL()
        {
            TllConstants.LicenseValidateStatus lvStatus = (TllConstants.LicenseValidateStatus)(TllConstants.LicenseEnumVals.LVS_INVALID);

            lvStatus = (TllConstants.LicenseValidateStatus)Module1.tllInitialize();
            // Any result other than LVS_VALID is reported as LVS_LIC_ERROR, so callers cannot tell
            // one failure code from another.
            if ((TllConstants.LicenseValidateStatus)TllConstants.LicenseEnumVals.LVS_VALID != lvStatus)
            {
                FlxActError* pflxerr = Module1.tllGetLastError();
                lvStatus = (TllConstants.LicenseValidateStatus)TllConstants.LicenseEnumVals.LVS_LIC_ERROR;
            }
            return lvStatus;
        }

        private unsafe UInt32 DeleteFulfillmentId(PCLString* fulfillmentId)
        {
            UInt32 status = Module1.tllDeleteFulfillmentId(Module1.vi(fulfillmentId));
            return status;
        }

        private unsafe TLLActivationInfo* GetDataByFulfillmentId(PCLString* fulfillmentId)
        {
            TLLActivationInfo* actInfoFromId = Module1.tllGetDataByFulfillmentId2(Module1.vi(fulfillmentId));
            return actInfoFromId;
        }
    }
}
