// Stand-in for the SAP HR SOAP client ZWS_HR_EMPLOYEE (a web reference generated from the
// customer's WSDL) and its request/response types, which are not available here. No SAP system
// is reached: each call appends one line with the request's fields to SapWs/<method>.log beside
// the exe. A request without a personnel number (PPernr) is answered with an error ObjReturn,
// any other with success (an ObjReturn whose ID is empty).
using System;
using System.IO;
using System.Net;

namespace timetrackService.TalrirelSAP
{
    public class ZWS_HR_EMPLOYEE
    {
        private static readonly object logLock = new object();

        /// <summary>
        /// Credentials and Timeout are only stored and nothing here reads them, whereas the
        /// generated SOAP client sends the credentials with each request and gives up on a call
        /// that outlasts Timeout.
        /// </summary>
        public ICredentials Credentials { get; set; }

        /// <summary>
        /// Milliseconds a call may take.
        /// </summary>
        public int Timeout { get; set; }

        public ZhrFmUpdateAddressDataResponse ZhrFmUpdateAddressData(ZhrFmUpdateAddressData request)
        {
            // No request reaches SAP: each call only logs, and its answer depends on nothing but
            // whether PPernr is empty, so every other field is accepted as it is.
            bool accepted = Record("ZhrFmUpdateAddressData", request.PPernr,
                "PPernr=" + request.PPernr,
                "PBegda=" + request.PBegda,
                "PEndda=" + request.PEndda,
                "PName2=" + request.PName2,
                "PStras=" + request.PStras,
                "PLocat=" + request.PLocat,
                "PPstlz=" + request.PPstlz,
                "PLand1=" + request.PLand1,
                "PTelnr=" + request.PTelnr,
                "PCom01=" + request.PCom01,
                "PNum01=" + request.PNum01,
                "PCom02=" + request.PCom02,
                "PNum02=" + request.PNum02,
                "PCom03=" + request.PCom03,
                "PNum03=" + request.PNum03);

            Bapiret2 objReturn = new Bapiret2();
            objReturn.Id = accepted ? "" : "E";
            objReturn.Message = accepted ? "" : "Personnel number (PPernr) is empty";
            objReturn.MessageV1 = accepted ? "" : "PPERNR";
            objReturn.MessageV2 = "";
            objReturn.MessageV3 = "";
            objReturn.MessageV4 = "";

            ZhrFmUpdateAddressDataResponse response = new ZhrFmUpdateAddressDataResponse();
            response.ObjReturn = objReturn;
            return response;
        }

        public ZhrFmUpdateBankDataResponse ZhrFmUpdateBankData(ZhrFmUpdateBankData request)
        {
            bool accepted = Record("ZhrFmUpdateBankData", request.PPernr,
                "PPernr=" + request.PPernr,
                "PBegda=" + request.PBegda,
                "PEndda=" + request.PEndda,
                "PBankl=" + request.PBankl,
                "PBankn=" + request.PBankn,
                "PBanks=" + request.PBanks,
                "PBkont=" + request.PBkont,
                "PBnksa=" + request.PBnksa,
                "PEmftx=" + request.PEmftx,
                "PIban=" + request.PIban,
                "PWaers=" + request.PWaers,
                "PZlsch=" + request.PZlsch,
                "PZweck=" + request.PZweck);

            ZhrFmUpdateBankDataResponse response = new ZhrFmUpdateBankDataResponse();
            response.ObjReturn = NewReturn(accepted);
            return response;
        }

        public ZhrFmUpdateFiscalDataResponse ZhrFmUpdateFiscalData(ZhrFmUpdateFiscalData request)
        {
            bool accepted = Record("ZhrFmUpdateFiscalData", request.PPernr,
                "PPernr=" + request.PPernr,
                "PBegda=" + request.PBegda,
                "PEndda=" + request.PEndda,
                "PCodrf=" + request.PCodrf,
                "PFname=" + request.PFname,
                "PHspse=" + request.PHspse,
                "PIncat=" + request.PIncat,
                "PMstat=" + request.PMstat,
                "PNdeph=" + request.PNdeph,
                "PNrdep=" + request.PNrdep,
                "PResid=" + request.PResid,
                "PWspse=" + request.PWspse);

            ZhrFmUpdateFiscalDataResponse response = new ZhrFmUpdateFiscalDataResponse();
            response.ObjReturn = NewReturn(accepted);
            return response;
        }

        public ZhrFmUpdatePersonalDataResponse ZhrFmUpdatePersonalData(ZhrFmUpdatePersonalData request)
        {
            // Like the XML serializer, PChildNr is sent only when PChildNrSpecified is set.
            bool accepted = Record("ZhrFmUpdatePersonalData", request.PPernr,
                "PPernr=" + request.PPernr,
                "PBegda=" + request.PBegda,
                "PEndda=" + request.PEndda,
                "PChildNr=" + (request.PChildNrSpecified ? request.PChildNr.ToString() : ""),
                "PMaritalStatus=" + request.PMaritalStatus);

            ZhrFmUpdatePersonalDataResponse response = new ZhrFmUpdatePersonalDataResponse();
            response.ObjReturn = NewReturn(accepted);
            return response;
        }

        public ZhrFmUpdateCommDataResponse ZhrFmUpdateCommData(ZhrFmUpdateCommData request)
        {
            bool accepted = Record("ZhrFmUpdateCommData", request.PPernr,
                "PPernr=" + request.PPernr,
                "PBegda=" + request.PBegda,
                "PEndda=" + request.PEndda,
                "PUsrty=" + request.PUsrty,
                "PUsrid=" + request.PUsrid,
                "PUsridLong=" + request.PUsridLong);

            ZhrFmUpdateCommDataResponse response = new ZhrFmUpdateCommDataResponse();
            response.ObjReturn = NewReturn(accepted);
            return response;
        }

        public ZhrFmUpdateDocumentResponse ZhrFmUpdateDocument(ZhrFmUpdateDocument request)
        {
            bool accepted = Record("ZhrFmUpdateDocument", request.PPernr,
                "PPernr=" + request.PPernr,
                "PBegda=" + request.PBegda,
                "PEndda=" + request.PEndda,
                "PIctyp=" + request.PIctyp,
                "PIcnum=" + request.PIcnum,
                "PAuth1=" + request.PAuth1,
                "PFpdat=" + request.PFpdat,
                "PExpid=" + request.PExpid,
                "PIscot=" + request.PIscot);

            ZhrFmUpdateDocumentResponse response = new ZhrFmUpdateDocumentResponse();
            response.ObjReturn = NewReturn(accepted);
            return response;
        }

        /// <summary>
        /// Appends "yyyy-MM-dd HH:mm:ss;field=value;..." to SapWs/&lt;method&gt;.log beside the
        /// exe and tells whether the request is accepted (it has a personnel number).
        /// </summary>
        private static bool Record(string method, string pernr, params string[] fields)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + ";"
                + string.Join(";", fields).Replace("\r", " ").Replace("\n", " ");
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SapWs");
            lock (logLock)
            {
                Directory.CreateDirectory(folder);
                File.AppendAllText(Path.Combine(folder, method + ".log"), line + Environment.NewLine);
            }
            return !string.IsNullOrEmpty(pernr);
        }

        private static Bapireturn NewReturn(bool accepted)
        {
            Bapireturn objReturn = new Bapireturn();
            objReturn.ID = accepted ? "" : "E";
            objReturn.MESSAGE = accepted ? "" : "Personnel number (PPernr) is empty";
            objReturn.MESSAGE_V1 = accepted ? "" : "PPERNR";
            objReturn.MESSAGE_V2 = "";
            objReturn.MESSAGE_V3 = "";
            objReturn.MESSAGE_V4 = "";
            return objReturn;
        }
    }

    /// <summary>
    /// The return structure of the address call. An empty Id means success.
    /// </summary>
    public class Bapiret2
    {
        public string Id { get; set; }
        public string Message { get; set; }
        public string MessageV1 { get; set; }
        public string MessageV2 { get; set; }
        public string MessageV3 { get; set; }
        public string MessageV4 { get; set; }
    }

    /// <summary>
    /// The return structure of the bank, fiscal, personal, comm and document calls. An empty ID
    /// means success.
    /// </summary>
    public class Bapireturn
    {
        public string ID { get; set; }
        public string MESSAGE { get; set; }
        public string MESSAGE_V1 { get; set; }
        public string MESSAGE_V2 { get; set; }
        public string MESSAGE_V3 { get; set; }
        public string MESSAGE_V4 { get; set; }
    }

    public class ZhrFmUpdateAddressData
    {
        public string PPernr { get; set; }
        public string PBegda { get; set; }
        public string PEndda { get; set; }
        public string PName2 { get; set; }
        public string PStras { get; set; }
        public string PLocat { get; set; }
        public string PPstlz { get; set; }
        public string PLand1 { get; set; }
        public string PTelnr { get; set; }
        public string PCom01 { get; set; }
        public string PNum01 { get; set; }
        public string PCom02 { get; set; }
        public string PNum02 { get; set; }
        public string PCom03 { get; set; }
        public string PNum03 { get; set; }
    }

    public class ZhrFmUpdateAddressDataResponse
    {
        public Bapiret2 ObjReturn { get; set; }
    }

    public class ZhrFmUpdateBankData
    {
        public string PPernr { get; set; }
        public string PBegda { get; set; }
        public string PEndda { get; set; }
        public string PBankl { get; set; }
        public string PBankn { get; set; }
        public string PBanks { get; set; }
        public string PBkont { get; set; }
        public string PBnksa { get; set; }
        public string PEmftx { get; set; }
        public string PIban { get; set; }
        public string PWaers { get; set; }
        public string PZlsch { get; set; }
        public string PZweck { get; set; }
    }

    public class ZhrFmUpdateBankDataResponse
    {
        public Bapireturn ObjReturn { get; set; }
    }

    public class ZhrFmUpdateFiscalData
    {
        public string PPernr { get; set; }
        public string PBegda { get; set; }
        public string PEndda { get; set; }
        public string PCodrf { get; set; }
        public string PFname { get; set; }
        public string PHspse { get; set; }
        public string PIncat { get; set; }
        public string PMstat { get; set; }
        public string PNdeph { get; set; }
        public string PNrdep { get; set; }
        public string PResid { get; set; }
        public string PWspse { get; set; }
    }

    public class ZhrFmUpdateFiscalDataResponse
    {
        public Bapireturn ObjReturn { get; set; }
    }

    public class ZhrFmUpdatePersonalData
    {
        public string PPernr { get; set; }
        public string PBegda { get; set; }
        public string PEndda { get; set; }
        public int PChildNr { get; set; }
        public bool PChildNrSpecified { get; set; }
        public string PMaritalStatus { get; set; }
    }

    public class ZhrFmUpdatePersonalDataResponse
    {
        public Bapireturn ObjReturn { get; set; }
    }

    public class ZhrFmUpdateCommData
    {
        public string PPernr { get; set; }
        public string PBegda { get; set; }
        public string PEndda { get; set; }
        public string PUsrty { get; set; }
        public string PUsrid { get; set; }
        public string PUsridLong { get; set; }
    }

    public class ZhrFmUpdateCommDataResponse
    {
        public Bapireturn ObjReturn { get; set; }
    }

    public class ZhrFmUpdateDocument
    {
        public string PPernr { get; set; }
        public string PBegda { get; set; }
        public string PEndda { get; set; }
        public string PIctyp { get; set; }
        public string PIcnum { get; set; }
        public string PAuth1 { get; set; }
        public string PFpdat { get; set; }
        public string PExpid { get; set; }
        public string PIscot { get; set; }
    }

    public class ZhrFmUpdateDocumentResponse
    {
        public Bapireturn ObjReturn { get; set; }
    }
}
