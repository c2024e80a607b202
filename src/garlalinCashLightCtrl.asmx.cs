/*
 * Exposes the point-of-sale back end as an ASMX web service. It covers table and room state, open
 * bills held in TABCONTITEMP with their variants in TAB_CONTI_VARIANTI, article and category
 * lists, stock movements, receipt and pre-bill print files, bill closing, and pass-through calls
 * to clsFunc, clsConti, clsControlli and the CiaoManager, CentralManager, AE and Mail controllers.
 * The class keeps no state of its own: each web method builds its own helpers and, where it
 * queries directly, its own OleDbConnection, mostly on entry 1 of the connection-string
 * collection. Settings are read both from this service's config and from the config file of
 * Cassa.exe in the pathGarlalinCashLight folder. Most methods catch every exception and report it
 * as a status object or as a "code|text" string whose first field is 0 on success; direct SQL
 * binds positional "?" parameters, so values must be added in placeholder order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.Services;
using zalbeVo.Models.CiaoManager;
using zalbeVo.Controller;
using System.Configuration;
using System.Drawing;
using Newtonsoft.Json;

namespace zalbeVo {
    /// <summary>
    /// Descrizione non accessibile.
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class garlalinCashLightCtrl : System.Web.Services.WebService {

        #region Ciao Manager APIs

        /// <summary>
        /// Served as JSON over HTTP GET through the ScriptMethod attribute, so a browser or script
        /// can call it with query-string arguments. A wrong key does not reach clsFunc: it throws
        /// into the catch, which answers with CustomerCode 0 and ERROR_CODE -1. Callers therefore
        /// read Status.ERROR_CODE rather than expect a fault.
        /// </summary>
        [WebMethod]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json,UseHttpGet =true)]
        public AvailableCustomerCode GetAvailableCustomerCode(string apiKey, string executionMethod) {

            // Each call gets its own clsFunc, used both for logging and for the work itself, so
            // nothing is shared between concurrent requests through this object.
            clsFunc fn = new clsFunc();

            try {

                // Logging the caller's address first lets every log block be tied to the client
                // that made the request; a dashed line of 100 characters closes the block on both
                // the success and the error path.
                fn.logger(3, "GetAvailableCodCli Invoking from: " + Context.Request.UserHostAddress.ToString());
                fn.logger(2, "Ceck API Key");
                // The key is compared as an exact, case-sensitive string. Throwing instead of
                // returning sends a bad key down the same catch path as any other failure, so the
                // caller sees "Incorrect API Key" in ERROR_DESCRIPTION.
                if (apiKey!= "YOUR_ORDERS_API_KEY"){
                    throw new Exception("Incorrect API Key");
                }
                AvailableCustomerCode output = fn.GetAvailableCustomerCode(executionMethod);
                
                fn.logger(2, "-".PadRight(100, '-'));
                return output;
            }
            catch (Exception ex)  {

                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);
                fn.logger(2, "-".PadRight(100, '-'));

                // The error reply still carries a full object with CustomerCode 0, so a JSON
                // client can always read Status without a null check.
                return new AvailableCustomerCode { CustomerCode=0, Status = new executionStatus { ERROR_CODE = -1, ERROR_DESCRIPTION = ex.Message } };

            }
        }

        /// <summary>
        /// Returns the bill rows for the given date as clsFunc builds them. On any failure,
        /// including a wrong key, the result is an empty list, so an empty answer can mean either
        /// no rows or an error; only the log tells the two apart.
        /// </summary>
        [WebMethod]
        public List<billBody> GetBillBodyToHistory(string apiKey, DateTime executionDate){


            clsFunc fn = new clsFunc();

            try {

                fn.logger(3, "GetBillBodyToHistory Invoking from: " + Context.Request.UserHostAddress.ToString());

                fn.logger(2, "Ceck API Key");
                if (apiKey != "YOUR_ORDERS_API_KEY")
                {
                    throw new Exception("Incorrect API Key");
                }
                List<billBody> output = fn.GetBillBodyToHistory(executionDate);

                
                fn.logger(2, "-".PadRight(100, '-'));
                return output;
            }
            catch (Exception ex)  {

                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);
                fn.logger(2, "-".PadRight(100, '-'));

                return new List<billBody>();

            }

        }

        /// <summary>
        /// Uses a different key from the order APIs. The reservation list comes from the
        /// CiaoManager controller, and its Status.Description is logged; a missing Status there
        /// would raise an exception handled by the catch.
        /// </summary>
        [WebMethod]
        public Models.CiaoManager.Reservations GetResevations(string apiKey) {

            clsFunc fn = new clsFunc();
            zalbeVo.Controller.CiaoManager fnCiaoMan = new zalbeVo.Controller.CiaoManager();

            try {

                fn.logger(3, "GetRoomsResevation Invoking from: " + Context.Request.UserHostAddress.ToString());

                fn.logger(2, "Ceck API Key");
                if (apiKey != "YOUR_RESERVATIONS_API_KEY")
                {
                    throw new Exception("Incorrect API Key");
                }
                Models.CiaoManager.Reservations er = fnCiaoMan.GetReservations();

                fn.logger(2, er.Status.Description);
                fn.logger(2, "-".PadRight(100, '-'));
                return er;
            }
            catch (Exception ex) {

                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);
                fn.logger(2, "-".PadRight(100, '-'));

                // Failures come back as a Reservations object whose Status holds code -1 and the
                // exception message, with no reservation data.
                return new Models.CiaoManager.Reservations { Status = new Models.CiaoManager.Status { Code = -1, Description = ex.Message } };

            }

        }

        /// <summary>
        /// Posts a room charge through the CiaoManager controller after the reservations key check.
        /// The controller's Status is returned unchanged, and its Description is logged whether the
        /// charge succeeded or not.
        /// </summary>
        [WebMethod]
        public Models.CiaoManager.Status AddCharges(string apiKey, RoomTransactionRequest roomTransaction) {

            clsFunc fn = new clsFunc();
            zalbeVo.Controller.CiaoManager fnCiaoMan = new zalbeVo.Controller.CiaoManager();
            CentralManager.Function fnc = new CentralManager.Function();

            try
            {


                fn.logger(3, "AddCharges Invoking from: " + Context.Request.UserHostAddress.ToString());

                fn.logger(2, "Ceck API Key");
                if (apiKey != "YOUR_RESERVATIONS_API_KEY")
                {
                    throw new Exception("Incorrect API Key");
                }

                Models.CiaoManager.Status er = fnCiaoMan.AddCharges(roomTransaction);

                fn.logger(2, er.Description);
                fn.logger(2, "-".PadRight(100, '-'));
                return er;
            }
            catch (Exception ex) {

                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);
                fn.logger(2, "-".PadRight(100, '-'));

                // A key mismatch or any exception becomes Status code -1 with the message as
                // Description.
                return new Models.CiaoManager.Status { Code = -1, Description = ex.Message };

            }

        }

        #endregion

        #region Cash Light Free APIs

        /// <summary>
        /// No key is required. CacheDuration 120 makes ASP.NET serve the same response for two
        /// minutes after the first call, so a changed recharge item only appears once that window
        /// has passed.
        /// </summary>
        [WebMethod(CacheDuration = 120)]
        public RechargeItem GetRechargeItem(){
            try
            {
                // The helper is created inside the try, so the catch needs a fresh one to log the
                // error.
                clsFunc fn = new clsFunc();
                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());
                fn.logger(3, "Get Item Recharge Details");
                return fn.GetRechargeItem();

                                
            }
            catch (Exception ex)
            {

                clsFunc fn = new clsFunc();
                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);
                fn.logger(1, "-".PadRight(100, '-'));

                // Errors come back as a RechargeItem with only Result filled: Code -1 and the
                // exception text.
                return new RechargeItem { Result=new Result { Code=-1, Description=ex.Message} };

            }

        }

        #endregion

        #region Framework Central Manager APIs

        /// <summary>
        /// Triggers a Central Manager run through CentralManager.Function, passing isSendOnly
        /// through untouched; it may be null because the parameter is optional.
        /// </summary>
        [WebMethod]
        public zalbeVo.Models.CentralManager.status CentralManagerExecution(string apiKey, string isSendOnly=null) {

            clsFunc fn = new clsFunc();
            CentralManager.Function fnc = new zalbeVo.CentralManager.Function();

            try {

                fn.logger(3, "CentralManagerExecution Invoking from: " + Context.Request.UserHostAddress.ToString());
                fn.logger(2, "Ceck API Key");
                // The expected key is not the literal itself but the decimal text of its
                // GetHashCode result, so a client must send that number. In this group errors come
                // back with code 1 rather than -1.
                if (apiKey != "YOUR_CENTRAL_MANAGER_API_KEY".GetHashCode().ToString()){
                    throw new Exception("Incorrect API Key");
                }
                Models.CentralManager.status s = fnc.CentralManagerExecution(isSendOnly);
                fn.logger(2, s.description);
                fn.logger(2, "-".PadRight(100, '-'));

                return s;

            }catch (Exception ex) {

                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);
                fn.logger(2, "-".PadRight(100, '-'));

                // Failure status uses code 1 with the exception message, matching the
                // positive-code-means-error rule the Central Manager methods below also log by.
                return new Models.CentralManager.status() { code = 1, description = ex.Message };

            }
        }

        /// <summary>
        /// Asks UpdateSoftware for the update details of the given application, passing hardware
        /// key, cash version and the two extra strings through. It then stamps the reply with this
        /// service's own assembly version and the physical folder of the site root, so the client
        /// can compare local and online versions.
        /// </summary>
        [WebMethod]
        public GarlalinUpdateVersion getGarlalinUpdateVersion(string applicationGuid, string hwKey = null, string cashVersion = null, string RegF="", string DtReview="") {

            clsFunc fn = new clsFunc();

            try{

                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());

                fn.logger(2, "Get online version details guid " + applicationGuid);

                string wsVersion = typeof(garlalinCashLightCtrl).Assembly.GetName().Version.ToString();

                GarlalinUpdateVersion version = new UpdateSoftware().getGarlalinUpdateVersion(applicationGuid, hwKey, cashVersion,RegF,DtReview);

                

                version.LocalWsVersion = wsVersion;
                // Server.MapPath("/") gives the physical path of the application root, for example
                // the folder where this .asmx is deployed.
                version.LocalWsPath= Server.MapPath("/");

                fn.logger(2, "-".PadRight(100, '-'));
                return version;
            }
            catch (Exception ex) {

                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);
                fn.logger(2, "-".PadRight(100, '-'));

                // On failure only status is filled, with Code -1; LocalWsVersion and LocalWsPath
                // stay unset.
                return new GarlalinUpdateVersion { status = new GarlalinUpdateVersionStatus { Code = -1, Description = ex.Message } };

            }


        }

        /// <summary>
        /// Decodes the QR-code JSON into company registry data through Controller.AE. Output
        /// caching of 60 seconds is keyed by the jsonData value, so repeating the same QR within a
        /// minute returns the stored answer without a new lookup.
        /// </summary>
        [WebMethod(CacheDuration = 60)]
        public AEModel getAE(string jsonData){
            
            clsFunc fn = new clsFunc();

            try {

                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());
                fn.logger(2, "Get Aegenzia Delle Entrate Anagrafica from json QR");
                fn.logger(3, "Details " + jsonData);

                Controller.AE AEAgzCont = new Controller.AE();

                AEModel _output = AEAgzCont.getAE(jsonData);

                // Negative codes are logged as errors and code 0 logs the company name; positive
                // codes are returned without any log line.
                if (_output.Result.Code < 0)
                {
                    fn.logger(1, _output.Result.Description);
                }

                if (_output.Result.Code == 0)
                {
                    fn.logger(2, "Company [" + _output.anag.denom + "]");
                }

                return _output;
            }
            catch (Exception ex) {

                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);
                fn.logger(2, "-".PadRight(100, '-'));

                // An exception yields an AEModel with only Result set to -1, so anag is null in
                // that reply.
                return new AEModel { Result = new Result { Code = -1, Description = ex.Message } };

            }

        }

        /// <summary>
        /// Forwards a JSON payload for a store and company to the Central Manager. A positive
        /// status code is logged as an error but still returned as-is, so the caller decides how to
        /// react.
        /// </summary>
        [WebMethod]
        public Models.CentralManager.status centralManagerSendJsonData(string apiKey, string storeCode, string companyEmail, string jsonString, string fileName) {

            clsFunc fn = new clsFunc();
            CentralManager.Function fnc = new zalbeVo.CentralManager.Function();

            try
            {

                fn.logger(3, "centralManagerSendJsonData Invoking from: " + Context.Request.UserHostAddress.ToString());
                fn.logger(2, "Ceck API Key");
                if (apiKey != "YOUR_CENTRAL_MANAGER_API_KEY".GetHashCode().ToString())
                {
                    throw new Exception("Incorrect API Key");
                }

                Models.CentralManager.status s = fnc.CentralManagerSendJsonData(storeCode, companyEmail, jsonString, fileName);

                if (s.code > 0) {
                    fn.logger(1, "[" + s.description + "]");

                }

                return s;

            }
            catch (Exception ex) {

                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);

                // Exceptions produce code 1, the same value the controller uses for failure, so
                // callers test for code greater than zero.
                return new Models.CentralManager.status() { code = 1, description = ex.Message };

            }
        }

        /// <summary>
        /// Tells the Central Manager that a store has sent its data; same key rule and same
        /// positive-code-is-error convention as the send method.
        /// </summary>
        [WebMethod]
        public Models.CentralManager.status centralManagerSentDataNotification(string apiKey, string storeCode, string companyEmail) {

            clsFunc fn = new clsFunc();
            CentralManager.Function fnc = new zalbeVo.CentralManager.Function();

            try {

                fn.logger(3, "centralManagerImportDataNotification Invoking from: " + Context.Request.UserHostAddress.ToString());
                fn.logger(2, "Ceck API Key");
                if (apiKey != "YOUR_CENTRAL_MANAGER_API_KEY".GetHashCode().ToString())
                {
                    throw new Exception("Incorrect API Key");
                }

                Models.CentralManager.status s = fnc.CentralManagerSentDataNotification(storeCode, companyEmail);

                if (s.code > 0)
                {
                    fn.logger(1, "[" + s.description + "]");

                }

                return s;

            }
            catch (Exception ex) {

                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);

                return new Models.CentralManager.status() { code = 1, description = ex.Message };

            }
        }

        /// <summary>
        /// Imports data for a store and company; isSendOnly is optional and handed to the
        /// controller untouched, which decides what a null value means.
        /// </summary>
        [WebMethod]
        public Models.CentralManager.status centralManagerImportData(string apiKey, string storeCode, string companyEmail, string isSendOnly=null){

            clsFunc fn = new clsFunc();
            CentralManager.Function fnc = new zalbeVo.CentralManager.Function();

            try
            {

                fn.logger(3, "centralManagerImportData Invoking from: " + Context.Request.UserHostAddress.ToString());
                fn.logger(2, "Ceck API Key");
                if (apiKey != "YOUR_CENTRAL_MANAGER_API_KEY".GetHashCode().ToString())
                {
                    throw new Exception("Incorrect API Key");
                }

                Models.CentralManager.status s = fnc.CentralManagerImportData(storeCode, companyEmail, isSendOnly);

                if (s.code > 0)
                {
                    fn.logger(1, "[" + s.description + "]");

                }

                return s;


            }
            catch (Exception ex)
            {

                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);

                return new Models.CentralManager.status() { code = 1, description = ex.Message };

            }


        }

        /// <summary>
        /// The API key travels inside the request object rather than as a parameter. request.type
        /// is read for the log before the key check, so a request without request or service throws
        /// into the catch.
        /// </summary>
        [WebMethod]
        public Models.CentralManager.GarlalinCashLightCentralManagerResponse centralManagerExportData(Models.CentralManager.GarlalinCashLightCentralManagerRequest centralManagerExportRequest) {

            Models.CentralManager.GarlalinCashLightCentralManagerResponse response = new Models.CentralManager.GarlalinCashLightCentralManagerResponse();
            clsFunc fn = new clsFunc();
            CentralManager.Function fnc = new zalbeVo.CentralManager.Function();

            try
            {

                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());

                fn.logger(2, "Central Manager type [ "+ centralManagerExportRequest.request.type + " ]");

                fn.logger(2, "Ceck API Key");
                // A wrong key returns at once with code -1 and the request type echoed, without
                // throwing, so it never reaches the catch and its code 1.
                if (centralManagerExportRequest.service.apiKey != "YOUR_CENTRAL_MANAGER_API_KEY".GetHashCode().ToString())
                {

                    return new Models.CentralManager.GarlalinCashLightCentralManagerResponse { requestType = centralManagerExportRequest.request.type, executionStatus = new Models.CentralManager.status { code = -1, description = "Incorrect API Key" } };
                }

                // The controller builds the whole response for the export type; this method only
                // wraps it.
                response = fnc.centralManagerExportData(centralManagerExportRequest.request.type);
                
                return response;
            }
            catch (Exception ex)
            {

                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);

                // The catch writes into the response object created at the start or returned by
                // the controller, setting code 1 and the exception text.
                response.executionStatus.code = 1;
                response.executionStatus.description = ex.Message;
                return response;

            }
        }


        #region Personal

        /// <summary>
        /// Dispatches people-entity management to clsFunc according to the request's requestType.
        /// No key is checked; the request object decides what is done.
        /// </summary>
        [WebMethod]
        public peopleEntityManagement managePeopleEntities(peopleEntityManagement peopleManagement) {

            peopleEntityManagement r = new peopleEntityManagement();
            clsFunc fn = new clsFunc();


            try
            {


                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());

                fn.logger(2, "People entities management type [ " + peopleManagement.requestType + " ]");

                r = fn.managePeopleEntities(peopleManagement);

                return r;


            }
            catch (Exception ex)
            {

                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);

                // The error is written into the fresh result object created before the try, so the
                // caller always gets a peopleEntityManagement with status code 1 and the message.
                r.status.ERROR_CODE = 1;
                r.status.ERROR_DESCRIPTION = ex.Message;
                return r;


            }



        }

        /// <summary>
        /// Runs a customer card transaction through clsFunc; the transaction type description is
        /// logged so each card operation can be found in the log.
        /// </summary>
        [WebMethod]
        public customerCardTransactionStatus customerCardTransaction(customerCardTranaction transactionDetails) {

            customerCardTransactionStatus output = new customerCardTransactionStatus();
            clsFunc fn = new clsFunc();

            try {


                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());

                fn.logger(2, "Customer Card Transaction " + transactionDetails.type.description);

                output = fn.customerCardTransaction( transactionDetails );

                return output;


            }
            catch (Exception ex) {

                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);


                // Failures set ERROR_CODE 1 on the output object built before the try and return
                // it.
                output.executionStatus.ERROR_CODE = 1;
                output.executionStatus.ERROR_DESCRIPTION = ex.Message;
                return output;


            }

        }

        #endregion

        #endregion

        #region metodits
        /// <summary>
        /// Returns a "flag|date" string, with the date formatted as dd/MM/yyyy, telling clients
        /// whether the software may still be used. The usage limit is a date fixed in the code, not
        /// a setting. The 240-second output cache means all clients get the same string for four
        /// minutes.
        /// </summary>
        [WebMethod(CacheDuration = 240)] public string getAbilitazioneSoftware() {
            // "0|" with no date is what the caller receives if an exception occurs before any
            // assignment.
            string retVal = "0|";

            clsFunc fn = new clsFunc();

            try{
                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());
                DateTime maxDate = new DateTime(2099, 1, 1);

                fn.logger(2, "Rilevo Abilitazione Data Software");
                fn.logger(3, "Data Massima Utilizzo Software " + maxDate.ToString("dd/MM/yyyy"));
                // The two comparisons are complementary: a limit after the current time gives flag
                // 1, a limit at or before it gives flag 0 and an error-level log line.
                if (maxDate > DateTime.Now){
                    fn.logger(3, "Data utilizzo software rispettata");
                    retVal = "1|" + maxDate.ToString("dd/MM/yyyy");
                }
                if (maxDate <= DateTime.Now){
                    fn.logger(1, "RAGGIUNTA DATA MASSIMA DI UTILIZZO SOFTWARE: " + maxDate.ToString("dd/MM/yyyy"));
                    retVal = "0|" + maxDate.ToString("dd/MM/yyyy");
                }
                retVal = "1|" + maxDate.ToString("dd/MM/yyyy");
                fn.logger(4, "Stringa di Output " + retVal);
                fn.logger(2, "-".PadRight(100, '-'));
                return retVal;
            }catch (Exception ex){
                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);
                fn.logger(2, "-".PadRight(100, '-'));
                return retVal;
            }
        }

        /// <summary>
        /// Returns the background colour list from clsFunc. Unlike most methods here, a failure
        /// returns null rather than an empty list, so callers must check for null.
        /// </summary>
        [WebMethod(CacheDuration = 320)] public List<backgroundColorItems> getBackgroundItemColor(){
            clsFunc fn = new clsFunc();

            try {
                List<backgroundColorItems> backgroundColorItems = new List<backgroundColorItems>();
                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());
                fn.logger(2, "Export background colors items list");
               
                backgroundColorItems = fn.getBackgroundItemColor();

                fn.logger(2, "-".PadRight(100, '-'));
                return backgroundColorItems;
            }
            catch (Exception ex)  {
                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);
                return null;
            }
        }
              
        /// <summary>
        /// Returns the whole tabArticoli table as a DataSet. This method has no try block, so a
        /// database error reaches the client as a SOAP fault instead of an empty result.
        /// </summary>
        [WebMethod]public DataSet getArticoli(){

            clsFunc fn = new clsFunc();

            fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());
            fn.logger(3, "Esportazione Completa Articoli");

            OleDbConnection cn = new OleDbConnection();
            // Connection string 1 is the database every direct query in this service uses unless a
            // caller selects another one.
            cn.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings[1].ToString();

            // The adapter opens the connection for Fill and closes it again afterwards, because it
            // finds it closed; that is why no Open or Close call appears here.
            OleDbDataAdapter da = new OleDbDataAdapter("SELECT * FROM tabArticoli", cn);
            DataSet ds = new DataSet();
            // AddWithKey makes Fill also read primary key information, so the returned table
            // carries its key columns and constraints to the client.
            da.MissingSchemaAction = MissingSchemaAction.AddWithKey;
            da.Fill(ds, "tabArticoli");

            // The whole table is logged as XML at the most detailed level, which can make the log
            // large when the table is big.
            fn.logger(4, ds.GetXml());
            fn.logger(3, "Clean GC");
            // A full collection followed by waiting for finalizers reclaims the adapter and
            // connection objects that were not disposed, before the response is sent.
            GC.Collect();
            GC.WaitForPendingFinalizers();

            fn.logger(3, "-".PadRight(100, '-'));
            return ds;
        }

        /// <summary>
        /// Same body as getMenuItems; the only difference is the 600-second output cache, so this
        /// variant may return a menu up to ten minutes old.
        /// </summary>
        [WebMethod(CacheDuration = 600)]
        public List<MenuItem> getMenuItemsCached(string apiKey){
            
            clsFunc fn = new clsFunc();

            try {

                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());
                fn.logger(3, "Get MenuItems Cached");
                // A wrong key throws into the catch, which answers with an empty list, so an empty
                // menu can also mean a rejected key.
                if (apiKey != "YOUR_ORDERS_API_KEY"){
                    throw new Exception("Incorrect API Key");
                }
                List<MenuItem> output = fn.getMenuItems();

                fn.logger(3, "-".PadRight(100, '-'));
                return output;
            }
            catch (Exception ex)
            {

                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);
                fn.logger(2, "-".PadRight(100, '-'));

                return new List<MenuItem>();

            }
        }

        /// <summary>
        /// Uncached twin of getMenuItemsCached: every call reads the menu again through clsFunc.
        /// </summary>
        [WebMethod]
        public List<MenuItem> getMenuItems(string apiKey)
        {

            clsFunc fn = new clsFunc();

            try
            {

                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());
                fn.logger(3, "Get MenuItems Cached");
                if (apiKey != "YOUR_ORDERS_API_KEY")
                {
                    throw new Exception("Incorrect API Key");
                }
                List<MenuItem> output = fn.getMenuItems();

                fn.logger(3, "-".PadRight(100, '-'));
                return output;
            }
            catch (Exception ex)
            {

                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);
                fn.logger(2, "-".PadRight(100, '-'));

                return new List<MenuItem>();

            }
        }

        /// <summary>
        /// Restores an order through clsConti.ripristinaConto for the given account and database
        /// name. There is no try block, so any exception becomes a SOAP fault; the returned string
        /// is logged and passed on unchanged.
        /// </summary>
        [WebMethod(Description = "", EnableSession = false)]
        public string restoreOrder(string nConto, string db) {
        
            clsFunc fn = new clsFunc();
            clsConti fnc=new clsConti ();
            
            string s = string.Empty;

            fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());
            fn.logger(3, "Ripristino Ordine: " + nConto);
            s= fnc.ripristinaConto(nConto, db);
            fn.logger(3, "Data Output: " + s);
            fn.logger(3, "-".PadRight(100, '-'));
            return s;


        }
        
        /// <summary>
        /// Returns articles with the price of the chosen price list exposed as PREZZO, optionally
        /// filtered by category and sorted by a caller-chosen column. Also joins background and
        /// text colours. There is no try block, so errors become SOAP faults.
        /// </summary>
        [WebMethod]
        public DataSet getArticoliListino(string listino, string orderByArt, string categoriaIn) {

            clsFunc fn = new clsFunc();

            fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());
            fn.logger(3, "Esportazione Articoli per listino " + listino + " della categoria: " + categoriaIn + " ordinati per: " + orderByArt);
            
            // Strips every character that is not a letter, digit or underscore, so the value can
            // only be a single column name sorted ascending. Example: "DESCRIZIONE DESC" becomes
            // "DESCRIZIONEDESC", which then fails as an unknown column; an empty result leaves
            // "ORDER BY a." with no column and the query fails.
            orderByArt = System.Text.RegularExpressions.Regex.Replace(orderByArt, "[^A-Za-z0-9_]", "");
            
            string ctrlCategoria = string.Empty;
            
            // The comparison with "ALL" is case-sensitive after trimming, so "all" is treated as a
            // real category code. A null categoriaIn throws here.
            if (categoriaIn.Trim() != "ALL")
            {

                // The category is bound as a parameter, and the parameter is added further down
                // under the same condition, so the placeholder count and parameter count stay
                // equal.
                ctrlCategoria = " WHERE a.CATEGORIA=? ";
                
            }

            string strConn = string.Empty;
            // The price list picks the price column: "1" uses PREZZO, "2" to "4" use PREZZO2 to
            // PREZZO4, each renamed to PREZZO. Any other value leaves strConn empty, and Fill then
            // fails on the empty command.
            if (listino == "1") {

              // Access SQL needs each extra join wrapped in parentheses, hence the nested
              // brackets. VAL turns the article code stored in the link tables into a number so it
              // can match a.CODICE. The columns named twice, a.CODICE and COLORE, are renamed by
              // the adapter with a numeric suffix such as CODICE1 and COLORE1.
              strConn = "SELECT a.ARTICOLO,a.IMG,a.CODICE,PREZZO AS PREZZO,a.IVA,a.DESCRIZIONE,a.GIACENZA,a.GIACENZAMINIMA,a.CATEGORIA,a.TIPOLOGIA,a.CODICE,a.CODPRINT,a.AUTOVAR,c.COLORE,e.COLORE " +
                            "FROM(((((TABARTICOLI a " +
                            "LEFT JOIN TAB_ARTICOLO_COLORE b ON a.CODICE = VAL(b.COD_ARTICOLO))" +
                            "LEFT Join TAB_COLORI  c  on b.COD_COLORE = c.COD_COLORE) " +
                            "LEFT JOIN TAB_ARTICOLO_COLORE_TESTO d ON a.CODICE = VAL(d.COD_ARTICOLO)) " +
                            "LEFT Join TAB_COLORI  e  on d.COD_COLORE = e.COD_COLORE) " +
                            ") " + ctrlCategoria + "  ORDER BY a." + orderByArt;

            }
            if (listino == "2") {

                strConn = "SELECT a.ARTICOLO,a.IMG,a.CODICE,PREZZO2 AS PREZZO,a.IVA,a.DESCRIZIONE,a.GIACENZA,a.GIACENZAMINIMA,a.CATEGORIA,a.TIPOLOGIA,a.CODICE,a.CODPRINT,a.AUTOVAR,c.COLORE,e.COLORE "+
                          "FROM(((((TABARTICOLI a "+
                          "LEFT JOIN TAB_ARTICOLO_COLORE b ON a.CODICE = VAL(b.COD_ARTICOLO))" +
                          "LEFT Join TAB_COLORI  c  on b.COD_COLORE = c.COD_COLORE) " +
                          "LEFT JOIN TAB_ARTICOLO_COLORE_TESTO d ON a.CODICE = VAL(d.COD_ARTICOLO)) " +
                          "LEFT Join TAB_COLORI  e  on d.COD_COLORE = e.COD_COLORE) " +
                          ") " + ctrlCategoria + " ORDER BY a." + orderByArt;

                        }
            if (listino == "3") {

                strConn = "SELECT a.ARTICOLO,a.IMG,a.CODICE,PREZZO3 AS PREZZO,a.IVA,a.DESCRIZIONE,a.GIACENZA,a.GIACENZAMINIMA,a.CATEGORIA,a.TIPOLOGIA,a.CODICE,a.CODPRINT,a.AUTOVAR,c.COLORE,e.COLORE " +
                          "FROM(((((TABARTICOLI a " +
                          "LEFT JOIN TAB_ARTICOLO_COLORE b ON a.CODICE = VAL(b.COD_ARTICOLO))" +
                          "LEFT Join TAB_COLORI  c  on b.COD_COLORE = c.COD_COLORE) " +
                          "LEFT JOIN TAB_ARTICOLO_COLORE_TESTO d ON a.CODICE = VAL(d.COD_ARTICOLO)) " +
                          "LEFT Join TAB_COLORI  e  on d.COD_COLORE = e.COD_COLORE) " +
                          ") " + ctrlCategoria + " ORDER BY a." + orderByArt;

                        }
            if (listino == "4") {

                strConn = "SELECT a.ARTICOLO,a.IMG,a.CODICE,PREZZO4 AS PREZZO,a.IVA,a.DESCRIZIONE,a.GIACENZA,a.GIACENZAMINIMA,a.CATEGORIA,a.TIPOLOGIA,a.CODICE,a.CODPRINT,a.AUTOVAR,c.COLORE,e.COLORE " +
                         "FROM(((((TABARTICOLI a " +
                         "LEFT JOIN TAB_ARTICOLO_COLORE b ON a.CODICE = VAL(b.COD_ARTICOLO))" +
                         "LEFT Join TAB_COLORI  c  on b.COD_COLORE = c.COD_COLORE) " +
                         "LEFT JOIN TAB_ARTICOLO_COLORE_TESTO d ON a.CODICE = VAL(d.COD_ARTICOLO)) " +
                         "LEFT Join TAB_COLORI  e  on d.COD_COLORE = e.COD_COLORE) " +
                         ") " + ctrlCategoria + " ORDER BY a." + orderByArt;

                        }
            fn.logger(4, strConn);

            OleDbConnection cn = new OleDbConnection();
            cn.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings[1].ToString();

            OleDbDataAdapter da = new OleDbDataAdapter(strConn, cn);
            // Same condition as the WHERE clause: the "?" exists only when a category filter was
            // built, so exactly one value is bound.
            if (categoriaIn.Trim() != "ALL")
            {
                da.SelectCommand.Parameters.AddWithValue("?", categoriaIn);
            }
            DataSet ds = new DataSet();
            da.MissingSchemaAction = MissingSchemaAction.AddWithKey;
            da.Fill(ds, "tabArticoli");

            fn.logger(4, ds.GetXml());
            fn.logger(3, "Clean GC");
            GC.Collect();
            GC.WaitForPendingFinalizers();

            fn.logger(3, "-".PadRight(100, '-'));
            return ds;
        }
               
        /// <summary>
        /// Returns every tabArticoli row whose categoria equals the given code. A null code is
        /// bound as an empty string, so the query still runs and simply matches nothing or empty
        /// categories. No try block.
        /// </summary>
        [WebMethod]
        public DataSet getArticoliCategoria(string codCategoria) {

            clsFunc fn = new clsFunc();

            fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());
            fn.logger(3, "Esportazione Completa Articoli Categoria " + codCategoria);

            OleDbConnection cn = new OleDbConnection();
            string strConn="SELECT * FROM tabArticoli  where categoria =?";
            cn.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings[1].ToString();

            OleDbDataAdapter da = new OleDbDataAdapter(strConn, cn);
            da.SelectCommand.Parameters.AddWithValue("?", codCategoria ?? string.Empty);
            DataSet ds = new DataSet();
            da.MissingSchemaAction = MissingSchemaAction.AddWithKey;
            da.Fill(ds, "tabArticoli");

            fn.logger(4, ds.GetXml());
            fn.logger(3, "Clean GC");
            GC.Collect();
            GC.WaitForPendingFinalizers();

            fn.logger(3, "-".PadRight(100, '-'));
            return ds;
        }
               
        /// <summary>
        /// Returns the whole category table ordered by P_CAT, the position field also used by the
        /// image variants below. No try block and no forced collection.
        /// </summary>
        [WebMethod]
        public DataSet getCategorieArticoli(){

            clsFunc fn = new clsFunc();

            fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());
            fn.logger(3, "Esportazione Completa Categorie Articoli");

            OleDbConnection cn = new OleDbConnection();
            string strConn = "SELECT * FROM tabCategorieArticoli ORDER BY P_CAT";
            cn.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings[1].ToString();

            OleDbDataAdapter da = new OleDbDataAdapter(strConn, cn);
            DataSet ds = new DataSet();
            da.MissingSchemaAction = MissingSchemaAction.AddWithKey;
            da.Fill(ds, "tabCategorieArticoli");

            fn.logger(4, ds.GetXml());
            fn.logger(3, "-".PadRight(100, '-'));

            return ds;
        }
            
        /// <summary>
        /// Returns the item design table as-is, in the table named tab_item_design. No try block.
        /// </summary>
        [WebMethod]
        public DataSet getTabItemStyle() {
            
            clsFunc fn = new clsFunc();

            fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());
            fn.logger(3, "Esportazione Completa tabella items design");
            
            OleDbConnection cn = new OleDbConnection();
            string strConn = "SELECT * FROM TAB_ITEM_DESIGN";
            cn.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings[1].ToString();

            OleDbDataAdapter da = new OleDbDataAdapter(strConn, cn);
            DataSet ds = new DataSet();
            da.MissingSchemaAction = MissingSchemaAction.AddWithKey;
            da.Fill(ds, "tab_item_design");

            fn.logger(4, ds.GetXml());
            fn.logger(3, "-".PadRight(100, '-'));

            return ds;
        }

        /// <summary>
        /// Applies a client-edited design table row by row through clsFunc.managingItemDesign and
        /// returns one "code|text" summary for the whole batch.
        /// </summary>
        [WebMethod(Description = "", EnableSession = false)]
        public string manageItemDesign(DataSet dtsTableLayoutItem) {

            
            clsFunc fn = new clsFunc();

            // Stays "0|Completed" only when the first table has no rows; otherwise it is replaced
            // by the results of the rows.
            string t = "0|Completed";

            try{
                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());
                fn.logger(3, "Gestione aggiornamento dati Design Item");

                fn.logger(4, dtsTableLayoutItem.GetXml());
                // Only the first table is read, and each row must have at least 19 columns in the
                // order managingItemDesign expects; a shorter row throws IndexOutOfRangeException,
                // which the catch turns into "1|" plus the message.
                foreach (DataRow dr in dtsTableLayoutItem.Tables[0].Rows){
                    fn.logger(3, "Aggiorno dati articolo: " + dr[0].ToString());
                    string esito = fn.managingItemDesign(dr[0].ToString(), dr[1].ToString(), dr[2].ToString(), dr[3].ToString(), dr[4].ToString(), dr[5].ToString(), dr[6].ToString(), dr[7].ToString(), dr[8].ToString(), dr[9].ToString(), dr[10].ToString(), dr[11].ToString(), dr[12].ToString(), dr[13].ToString(), dr[14].ToString(), dr[15].ToString(), dr[16].ToString(), dr[17].ToString(), dr[18].ToString());
                    fn.logger(4, esito);
                    // Until an error has been recorded, each row's result replaces t. Once a
                    // result starts with "1" it becomes "1|Some error received" and stays, because
                    // later rows no longer pass this test. Trace: "0|ok", "1|bad", "0|ok" ends as
                    // "1|Some error received"; "0|a", "0|b" ends as "0|b".
                    if (t.Split('|')[0].ToString() != "1") {
                        t = esito;
                    }
                    if (t.Split('|')[0].ToString() == "1"){
                        t = "1|Some error received";
                    }
                }
                fn.logger(3, "-".PadRight(100, '-'));
                return t;
            }
            catch (Exception ex) {
                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);
                return "1|" + ex.Message;
            }
        }

        /// <summary>
        /// Returns the stock details of one article from clsFunc; on failure a fresh object with
        /// status ERROR_CODE 1 and the message is returned instead.
        /// </summary>
        [WebMethod]
        public itemStockWarehouse getItemStockWarehouse(string itemCode) {

            clsFunc fn = new clsFunc();

            try
            {
                itemStockWarehouse output = new itemStockWarehouse();
                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());
                fn.logger(2, "Export item stock details for item code: " + itemCode);

                return fn.getItemStockWarehouse(itemCode);
                
            }
            catch (Exception ex) {
                itemStockWarehouse output = new itemStockWarehouse();

                output.status = new executionStatus { ERROR_CODE = 1, ERROR_DESCRIPTION = ex.Message };
                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);
                return output;
            }



            
        }

        /// <summary>
        /// Returns stock details for all articles of a category. On error the list holds a single
        /// element whose only content is the error status, so callers must check the first item's
        /// status before treating the list as data.
        /// </summary>
        [WebMethod]
        public List<itemStockWarehouse> getItemsStockWarehouse(string category)
        {

            clsFunc fn = new clsFunc();

            try
            {
                List<itemStockWarehouse> output = new List<itemStockWarehouse>();
                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());
                fn.logger(2, "Export item stock details for category code: " + category);

                output = fn.getItemsStockWarehouse(category);
                fn.logger(2, "-".PadRight(100, '-'));
                return output;

            }
            catch (Exception ex)
            {
                var item = new itemStockWarehouse
                {
                    status = new executionStatus
                    {
                        ERROR_CODE = 1,
                        ERROR_DESCRIPTION = ex.Message
                    }
                };
                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);

                return new List<itemStockWarehouse> { item };
            }




        }

        /// <summary>
        /// Returns the ingredient stock list after checking the key. The key is trimmed first, so
        /// surrounding spaces are tolerated; a null key throws in Trim and is reported through the
        /// same error status as a wrong key.
        /// </summary>
        [WebMethod]
        public ingredientsStock getIngredientsWarehouse(string key)
        {

            clsFunc fn = new clsFunc();

            try
            {
                ingredientsStock output = new ingredientsStock();
                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());
                fn.logger(2, "Export ingredients stock details");

                if (key.Trim() != "YOUR_INGREDIENTS_API_KEY") {
                    throw new Exception("Input key not valid!");
                }

                return fn.getIngredientsWarehouse();

            }
            catch (Exception ex)
            {
                ingredientsStock output = new ingredientsStock();
                output.status = new executionStatus { ERROR_CODE = 1, ERROR_DESCRIPTION = ex.Message };
                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);
                return output;
            }




        }

        /// <summary>
        /// Builds a category list with the linked image of each category. Every column is typed as
        /// string, so numbers and nulls reach the client as text. Cached 60 seconds. On failure the
        /// DataSet returned may have no table at all.
        /// </summary>
        [WebMethod(CacheDuration = 60)]
        public DataSet getCategorieArticoliImg(){

            clsFunc fn = new clsFunc();
            DataSet structuredItemCategory = new DataSet();

            try {

                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());
                fn.logger(3, "Esportazione Completa Categorie Articoli");

                OleDbConnection cn = new OleDbConnection();
                cn.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings[1].ToString();

                System.Data.DataTable ds = new System.Data.DataTable("tabCategorieArticoli");
                ds.Columns.Add(new DataColumn("COD_CAT", typeof(String)));
                ds.Columns.Add(new DataColumn("DESC_CAT", typeof(String)));
                ds.Columns.Add(new DataColumn("NART_CAT", typeof(String)));
                ds.Columns.Add(new DataColumn("SUBCAT_CAT", typeof(String)));
                ds.Columns.Add(new DataColumn("P_CAT", typeof(String)));

                ds.Columns.Add(new DataColumn("COD_IMG", typeof(String)));
                ds.Columns.Add(new DataColumn("DESTTYPE_IMG", typeof(String)));
                ds.Columns.Add(new DataColumn("DESC_IMG", typeof(String)));
                ds.Columns.Add(new DataColumn("CONTENT_IMG", typeof(String)));


                // A DataReader needs an open connection, unlike the adapter, so this method opens
                // and later closes it itself.
                cn.Open();

                // The iif calls turn nulls into empty strings. Only image links with dest_type '1'
                // are joined; a category with several such links yields one row per link, and a
                // category without one still appears with empty image fields.
                OleDbCommand cmd = new OleDbCommand("SELECT a.codCategoria,a.descrizione,a.NARTICOLITABELLA,iif( a.SUBCATEGORIA IS NULL, '', a.SUBCATEGORIA ), iif( a.P_CAT IS NULL, '', a.P_CAT ),iif( b.cod_img IS NULL, '', b.cod_img ), iif( b.dest_type IS NULL, '', b.dest_type ),iif( c.IMG_DESCRIPTION IS NULL, '', c.IMG_DESCRIPTION ),c.IMG_CONTENT  \r\nFROM (((tabCategorieArticoli   a \r\n Left Join  tab_img_dest b ON (a.codCategoria = b.cod_dest  and b.dest_type ='1'))\r\n Left Join  tab_img c ON b.COD_IMG = c.COD)) ORDER BY P_CAT", cn);
                OleDbDataReader r = cmd.ExecuteReader();



                while (r.Read())
                {
                    fn.logger(3, String.Format("Categoria: {0}", r[0].ToString()));

                    System.Data.DataRow dr = ds.NewRow();
                    dr["COD_CAT"] = r[0].ToString();
                    dr["DESC_CAT"] = r[1].ToString();
                    dr["NART_CAT"] = r[2].ToString();
                    dr["SUBCAT_CAT"] = r[3].ToString();
                    dr["P_CAT"] = r[4].ToString();
                    dr["COD_IMG"] = r[5].ToString();
                    dr["DESTTYPE_IMG"] = r[6].ToString();
                    dr["DESC_IMG"] = r[7].ToString();
                    // The image content is logged only when it is not blank; the length logged is
                    // the number of characters of its text form.
                    if (r[8].ToString().Trim() != string.Empty)
                    {
                        fn.logger(4, r[8].ToString());
                        fn.logger(4, "Dimensione Stringa Immagine: " + r[8].ToString().Length.ToString());
                    }
                    dr["CONTENT_IMG"] = r[8].ToString();
                    ds.Rows.Add(dr);

                }

                r.Close();



                cn.Close();

                structuredItemCategory.Tables.Add(ds);

                fn.logger(4, structuredItemCategory.GetXml());
                fn.logger(3, "-".PadRight(100, '-'));

                return structuredItemCategory;
            }
            catch (Exception ex) {

                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);
                return structuredItemCategory;
                
            }

            

        }

        /// <summary>
        /// Same category and image list as getCategorieArticoliImg, minus the categories listed in
        /// the tabletAppFilter setting of the Cassa.exe config.
        /// </summary>
        [WebMethod(CacheDuration =60)]
        public DataSet getCategorieArticoliImgFilter(){

            clsFunc fn = new clsFunc();
            DataSet structuredItemCategory = new DataSet();

            try {

                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());
                fn.logger(3, "Esportazione Categorie Articoli con filtro");

                // OpenExeConfiguration with the full path of Cassa.exe loads that program's own
                // .exe.config, so the cash application and this service share its settings.
                System.Configuration.Configuration cnf = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationManager.AppSettings["pathGarlalinCashLight"].ToString() + "\\Cassa.exe");

                OleDbConnection cn = new OleDbConnection();
                cn.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings[1].ToString();

                System.Data.DataTable ds = new System.Data.DataTable("tabCategorieArticoli");
                ds.Columns.Add(new DataColumn("COD_CAT", typeof(String)));
                ds.Columns.Add(new DataColumn("DESC_CAT", typeof(String)));
                ds.Columns.Add(new DataColumn("NART_CAT", typeof(String)));
                ds.Columns.Add(new DataColumn("SUBCAT_CAT", typeof(String)));
                ds.Columns.Add(new DataColumn("P_CAT", typeof(String)));

                ds.Columns.Add(new DataColumn("COD_IMG", typeof(String)));
                ds.Columns.Add(new DataColumn("DESTTYPE_IMG", typeof(String)));
                ds.Columns.Add(new DataColumn("DESC_IMG", typeof(String)));
                ds.Columns.Add(new DataColumn("CONTENT_IMG", typeof(String)));


                cn.Open();

                // A missing tabletAppFilter key gives a null setting and Value throws, so the
                // method returns the empty DataSet through the catch.
                string appFilter = cnf.AppSettings.Settings["tabletAppFilter"].Value.ToString();
                string catToExclude = string.Empty;

                if (!string.IsNullOrEmpty(appFilter.Trim()))
                {
                    fn.logger(3, "Esclusione Categorie: " + appFilter);
                    // The setting's text is placed inside the NOT IN list as written. Example:
                    // "3,7" gives " AND a.codCategoria NOT IN (3,7) ", removing categories 3 and
                    // 7.
                    catToExclude = " AND a.codCategoria NOT IN (" + appFilter + ") ";
                }


                // "WHERE 1=1" lets the optional AND clause be appended whether or not a filter
                // exists.
                string strConn = "SELECT a.codCategoria,a.descrizione,a.NARTICOLITABELLA,iif( a.SUBCATEGORIA IS NULL, '', a.SUBCATEGORIA ), iif( a.P_CAT IS NULL, '', a.P_CAT ),iif( b.cod_img IS NULL, '', b.cod_img ), iif( b.dest_type IS NULL, '', b.dest_type ),iif( c.IMG_DESCRIPTION IS NULL, '', c.IMG_DESCRIPTION ),c.IMG_CONTENT  \r\n" +
                "FROM (((tabCategorieArticoli   a \r\n"+ 
                " Left Join  tab_img_dest b ON (a.codCategoria = b.cod_dest  and b.dest_type ='1'))\r\n"+
                " Left Join  tab_img c ON b.COD_IMG = c.COD)) WHERE 1=1 " + catToExclude + " ORDER BY P_CAT";

                OleDbCommand cmd = new OleDbCommand(strConn, cn);
                OleDbDataReader r = cmd.ExecuteReader();
                
                while (r.Read())
                {
                    fn.logger(3, String.Format("Categoria: {0}", r[0].ToString()));

                    System.Data.DataRow dr = ds.NewRow();
                    dr["COD_CAT"] = r[0].ToString();
                    dr["DESC_CAT"] = r[1].ToString();
                    dr["NART_CAT"] = r[2].ToString();
                    dr["SUBCAT_CAT"] = r[3].ToString();
                    dr["P_CAT"] = r[4].ToString();
                    dr["COD_IMG"] = r[5].ToString();
                    dr["DESTTYPE_IMG"] = r[6].ToString();
                    dr["DESC_IMG"] = r[7].ToString();
                    if (r[8].ToString().Trim() != string.Empty)
                    {
                        fn.logger(4, r[8].ToString());
                        fn.logger(4, "Dimensione Stringa Immagine: " + r[8].ToString().Length.ToString());
                    }
                    dr["CONTENT_IMG"] = r[8].ToString();
                    ds.Rows.Add(dr);

                }

                r.Close();



                cn.Close();

                structuredItemCategory.Tables.Add(ds);

                fn.logger(4, structuredItemCategory.GetXml());
                fn.logger(3, "-".PadRight(100, '-'));

                return structuredItemCategory;
            }
            catch (Exception ex) {

                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);
                return structuredItemCategory;
                
            }

            

        }

        /// <summary>
        /// Autocomplete helper: returns the descriptions of articles whose description starts with
        /// the given text. Output cache of 240 seconds is keyed by prefixText.
        /// </summary>
        [WebMethod(CacheDuration = 240)]
        public string[] FindArt(string prefixText){

            OleDbConnection cn = new OleDbConnection();
            
            try{

                clsFunc fn = new clsFunc();

                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());
                fn.logger(3, "Find Art from words: " + prefixText);

                cn.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings[1].ToString();
                // Opened before Fill, so the adapter leaves it open and the explicit Close after
                // the loop is needed.
                cn.Open();
                OleDbDataAdapter da = new OleDbDataAdapter("Select * from tabArticoli where descrizione like @prefixText", cn);
                // OleDb ignores the parameter name and binds by position; the "@prefixText" in the
                // SQL is just the single placeholder. Example: "piz" becomes "piz%" and matches
                // "Pizza" and "pizzetta" when the column comparison ignores case, which this
                // method does not control.
                da.SelectCommand.Parameters.Add("@prefixText", OleDbType.VarChar, 80).Value = prefixText + "%";
                DataTable dt = new DataTable();
                da.Fill(dt);
                // The array is sized to the row count and filled in the order the rows came back;
                // the query has no ORDER BY.
                string[] items = new string[dt.Rows.Count];
                
                int i = 0;
                foreach (DataRow dr in dt.Rows) {
                    items.SetValue(dr["descrizione"].ToString(), i);
                    i = i + 1;
                }
                cn.Close();
                return items;
            }
            catch (Exception ex){
                
                if (cn.State != ConnectionState.Closed) {
                    cn.Close();
                }

                clsFunc fn = new clsFunc();

                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);
                fn.logger(1, "-".PadRight(100, '-'));
                // Any failure returns an empty array, the same answer as no match.
                return new string[0];
            }
        }

        /// <summary>
        /// Moves the rows the client sends into the open bill of another table. It refuses when the
        /// target table is flagged in use, reuses or creates the target's account code, inserts
        /// each row into TABCONTITEMP, repoints its variants, and updates the target's total and
        /// state after every row. Returns "0|..." with the row count or "1|" with the reason.
        /// </summary>
        [WebMethod(Description = "", EnableSession = false)]
        public string moveItemToTable(string nTavoloOld, string nContoOld, string nTavolo, DataSet dts) {

            

            System.Data.OleDb.OleDbConnection cn = new System.Data.OleDb.OleDbConnection();
            garlalinClassLib.clsLanguage lang = new garlalinClassLib.clsLanguage();

            string output = string.Empty;
            
            clsFunc fn = new clsFunc();

            
            try {

                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());

                cn.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings[1].ToString();
                cn.Open();

                int c = 0;
                decimal valore;
                valore = 0;
                string nContoNew = string.Empty;
                string statoTavolo = string.Empty;
                
                fn.logger(3, "Spostamento articoli da Tavolo: " + nTavoloOld + " conto: " + nContoOld + " a Tavolo: " + nTavolo);

                fn.logger(3, "Rilevo lingua di sistema server");
                // The server language from the Cassa.exe config picks the text of the localized
                // refusal message.
                System.Configuration.Configuration cnf = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationManager.AppSettings["pathGarlalinCashLight"].ToString() + "\\Cassa.exe");
                string appLang = cnf.AppSettings.Settings["appLang"].Value.ToString();
                fn.logger(4, "Lingua di sistema server " + appLang);

                fn.logger(3, "Rilevo numero conto tavolo di destinazione");
                string strconn = "SELECT * FROM TABTAVOLI WHERE NUMERO =?";
                OleDbCommand cmd = new OleDbCommand(strconn, cn);
                cmd.Parameters.AddWithValue("?", nTavolo ?? string.Empty);
                fn.logger(4, cmd.CommandText);
                OleDbDataReader r = cmd.ExecuteReader();
                // With several tables of the same number, the values of the last row read win.
                while (r.Read()) {
                    // UTILIZZATO '1' is the lock that setStatoUtilizzoTbl sets with "occupa". A
                    // locked target stops the move before any insert, because a non-empty output
                    // skips the insert loop.
                    if (r["utilizzato"].ToString() == "1")
                    {
                        output = "1|" + lang.getStringDescription("msg.statoTavolo", appLang);
                    }
                    else {
                        nContoNew = r["codiceConto"].ToString();
                        statoTavolo = r["stato"].ToString();
                        // The table's current total, used as the start of the running sum; an
                        // empty or non-numeric VALORE throws and the whole move is reported as
                        // "1|" plus the message.
                        valore = decimal.Parse(r["valore"].ToString());

                        if (nContoNew.Trim() == string.Empty) {

                            // A target table without an account gets a new code made from the
                            // current time, down to milliseconds, in the
                            // day-month-year-hour-minute-second-millisecond form.
                            nContoNew = System.DateTime.Now.ToString("ddMMyyyyHHmmssfff");

                            fn.logger(3, "Genero nuovo conto " + nContoNew + " su tavolo " + nTavolo + " perchè vuoto in fase di spostamento articoli");

                            
                        }

                    }
                    
                    
                }
                r.Close();
                // An empty output means no refusal was recorded, so the rows are inserted.
                if (output.Trim() == string.Empty) {

                    fn.logger(3, "Inserimento Dettagli in Conto: " + nContoNew + " al Tavolo: " + nTavolo);

                    fn.logger(4, dts.GetXml());
                    foreach (DataRow dr in dts.Tables[0].Rows) {
                        string varCC = "0";
                        // A PRINTSTATE of "-1" from the client is stored as "0"; any other value
                        // is stored as sent.
                        if (dr[15].ToString() == "-1")
                        {
                            varCC = "0";
                        }
                        else {
                            varCC = dr[15].ToString();
                        }
                        string strCom = "INSERT INTO TABCONTITEMP " +
                                        "(QTA,CODART,ART,DESCRIZIONE,PREZZO,PREZZOTOTALE,IVA,CODCONTO,DATA,NTAVOLO,"+
                                        "codCam,TIPO,STATOTAVOLO,CODCASSA,PRINTSTATE,IDMOVIMENTO,VARIANTI,T_ID)" +
                                        " VALUES(?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?)";

                        OleDbCommand cmd1 = new OleDbCommand(strCom, cn);
                        // Columns 1 to 18 of each row fill the INSERT in placeholder order; column
                        // 0 is not stored. The row's own account and table, in columns 8 and 10,
                        // are replaced by the target's account and table number.
                        AddTextParameters(cmd1, dr[1].ToString(), dr[2].ToString(), dr[3].ToString(), dr[4].ToString(), dr[5].ToString(), dr[6].ToString(), dr[7].ToString(), nContoNew, dr[9].ToString(), nTavolo,
                                          dr[11].ToString(), dr[12].ToString(), dr[13].ToString(), dr[14].ToString(), varCC, dr[16].ToString(), dr[17].ToString(), dr[18].ToString());
                        fn.logger(4, cmd1.CommandText);
                        cmd1.ExecuteNonQuery();
                        c = c + 1;

                        // A movement id other than "0" means the row has variants; their
                        // TAB_CONTI_VARIANTI rows are moved from the old account to the new one
                        // for that movement only.
                        if (dr[16].ToString() != "0") {
                            OleDbCommand cmdUpdCont = new OleDbCommand("UPDATE TAB_CONTI_VARIANTI SET CODCONTO=? WHERE CODCONTO=? AND IDMOVIMENTO=?", cn);
                            cmdUpdCont.Parameters.AddWithValue("?", nContoNew);
                            cmdUpdCont.Parameters.AddWithValue("?", nContoOld ?? string.Empty);
                            cmdUpdCont.Parameters.AddWithValue("?", dr[16].ToString());
                            fn.logger(4, cmdUpdCont.CommandText);
                            cmdUpdCont.ExecuteNonQuery();
                        }
                        

                        // Column 6 is the row total. Example: a table at 10,00 receiving a row of
                        // 4,50 goes to 14,50, and the next row adds to 14,50.
                        decimal valoreFinale = valore + decimal.Parse(dr[6].ToString());
                        fn.logger(3, "Nuovo importo conto "+ nContoNew +" da " + valore.ToString("N02") + " a " + valoreFinale);
                        valore = valoreFinale;
                        // A table that is free, or has no state, becomes OCCUPATO as soon as it
                        // receives its first moved row.
                        if (statoTavolo.Trim() == "LIBERATO" || statoTavolo.Trim() == string.Empty) {
                            statoTavolo = "OCCUPATO";
                            fn.logger(3, "Imposto stato tavolo OCCUPATO perchè trovato come LIBERO");
                        }

                                                                        
                        // The table row is rewritten after every insert, so if a later row fails,
                        // the stored total still covers the rows already moved.
                        string strcom2 = "UPDATE TABTAVOLI SET VALORE=?,STATO=?,CODICECONTO=? WHERE NUMERO=?";
                        OleDbCommand cmd2 = new OleDbCommand(strcom2, cn);
                        AddTextParameters(cmd2, valore.ToString(), statoTavolo, nContoNew, nTavolo);
                        fn.logger(4, cmd2.CommandText);
                        cmd2.ExecuteNonQuery();

                        // Rewritten on every row, so the final text carries the total count of
                        // moved rows.
                        output = "0|Spostati " + c + " su Tavolo:" + nTavolo;


                    } //fine foreach per query INSERT su Conto elementi da spostare
                }
                cn.Close();
                

                fn.logger(3, output);
                fn.logger(2, "-".PadRight(100, '-'));
                return output;

            }
            catch (Exception ex){
                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);
                if (cn.State != ConnectionState.Closed) {
                    cn.Close();
                }
                fn.logger(1, "-".PadRight(100, '-'));
                return "1|" + ex.Message;
            }
        }

        /// <summary>
        /// Returns the variant categories ordered by id. Cached 120 seconds; on failure the DataSet
        /// is returned empty.
        /// </summary>
        [WebMethod(CacheDuration = 120)]
        public DataSet getCatVar() {

            DataSet ds = new DataSet();
            OleDbConnection cn = new OleDbConnection();

            try {
                clsFunc fn = new clsFunc();

                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());
                fn.logger(3, "Esportazione Completa Categorie Varianti");

                cn.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings[1].ToString();

                OleDbDataAdapter da = new OleDbDataAdapter("SELECT * FROM TAB_CATEGORIE_VARIANTI order by id", cn);

                da.MissingSchemaAction = MissingSchemaAction.AddWithKey;
                da.Fill(ds, "TAB_CATEGORIE_VARIANTI");

                fn.logger(4, ds.GetXml());
                fn.logger(3, "-".PadRight(100, '-'));

                return ds;
            }
            catch (Exception ex){

                if (cn.State != ConnectionState.Closed) {
                    cn.Close();
                }

                clsFunc fn = new clsFunc();

                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);
                fn.logger(1, "-".PadRight(100, '-'));
                return ds;
            }
        }

        /// <summary>
        /// Returns the variant list sorted by the column named after the "|" in the orderBy setting
        /// of the Cassa.exe config.
        /// </summary>
        [WebMethod(CacheDuration = 120)]
        public DataSet getAnagVar() {

            DataSet ds = new DataSet();
            OleDbConnection cn = new OleDbConnection();

            try {
                clsFunc fn = new clsFunc();

                System.Configuration.Configuration cnf = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationManager.AppSettings["pathGarlalinCashLight"].ToString() + "\\Cassa.exe");

                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());
                fn.logger(3, "Esportazione Completa Anagrafica Varianti");

                cn.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings[1].ToString();
                // Example: a setting of "x|DESCRIZIONE" sorts by DESCRIZIONE. A setting without
                // "|" makes index 1 fail, and the catch returns the empty DataSet.
                OleDbDataAdapter da = new OleDbDataAdapter("SELECT * FROM TAB_ANAG_VAR ORDER BY " + cnf.AppSettings.Settings["orderBy"].Value.ToString().Split('|')[1].ToString().Trim(), cn);

                da.MissingSchemaAction = MissingSchemaAction.AddWithKey;
                da.Fill(ds, "TAB_ANAG_VAR");

                fn.logger(4, ds.GetXml());
                fn.logger(3, "-".PadRight(100, '-'));
                return ds;
            }
            catch (Exception ex) {

                if (cn.State != ConnectionState.Closed) {
                    cn.Close();
                }

                clsFunc fn = new clsFunc();

                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);
                fn.logger(1, "-".PadRight(100, '-'));
                return ds;
            }
        }

        /// <summary>
        /// Returns the colour table. Cached 120 seconds. The XML logged before Fill is that of the
        /// still empty DataSet.
        /// </summary>
        [WebMethod(CacheDuration = 120)]
        public DataSet getColori() {

            DataSet ds = new DataSet();
            OleDbConnection cn = new OleDbConnection();

            try {
                clsFunc fn = new clsFunc();

                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());
                fn.logger(3, "Esportazione Completa Tabella Colori");

                cn.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings[1].ToString();
                OleDbDataAdapter da = new OleDbDataAdapter("SELECT * FROM TAB_COLORI", cn);

                fn.logger(4, ds.GetXml());
                da.MissingSchemaAction = MissingSchemaAction.AddWithKey;
                da.Fill(ds, "TAB_COLORI");

                fn.logger(3, "-".PadRight(100, '-'));
                return ds;
            }
            catch (Exception ex)  {

                if (cn.State != ConnectionState.Closed) {
                    cn.Close();
                }

                clsFunc fn = new clsFunc();

                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);
                fn.logger(1, "-".PadRight(100, '-'));
                return ds;
            }
        }

        /// <summary>
        /// Returns the article-to-background-colour links, the table getArticoliListino joins as b.
        /// </summary>
        [WebMethod(CacheDuration = 120)]
        public DataSet getArticoloColore() {

            DataSet ds = new DataSet();
            OleDbConnection cn = new OleDbConnection();

            try {
                clsFunc fn = new clsFunc();

                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());
                fn.logger(3, "Esportazione Completa Tabella Associazione Articolo Colore");

                cn.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings[1].ToString();
                OleDbDataAdapter da = new OleDbDataAdapter("SELECT * FROM TAB_ARTICOLO_COLORE", cn);

                fn.logger(4, ds.GetXml());
                da.MissingSchemaAction = MissingSchemaAction.AddWithKey;
                da.Fill(ds, "TAB_ARTICOLO_COLORE");

                fn.logger(3, "-".PadRight(100, '-'));
                return ds;

            }
            catch (Exception ex)  {

                if (cn.State != ConnectionState.Closed) {
                    cn.Close();
                }

                clsFunc fn = new clsFunc();

                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);
                fn.logger(1, "-".PadRight(100, '-'));
                return ds;
            }
        }

        /// <summary>
        /// Returns the article-to-text-colour links, joined as d in getArticoliListino.
        /// </summary>
        [WebMethod(CacheDuration = 120)]
        public DataSet getTestoArticoloColore() {

            DataSet ds = new DataSet();
            OleDbConnection cn = new OleDbConnection();

            try {
                clsFunc fn = new clsFunc();

                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());
                fn.logger(3, "Esportazione Completa Tabella Associazione Colore Testo Articolo");

                cn.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings[1].ToString();
                OleDbDataAdapter da = new OleDbDataAdapter("SELECT * FROM TAB_ARTICOLO_COLORE_TESTO", cn);

                fn.logger(4, ds.GetXml());
                da.MissingSchemaAction = MissingSchemaAction.AddWithKey;
                da.Fill(ds, "TAB_ARTICOLO_COLORE_TESTO");

                fn.logger(3, "-".PadRight(100, '-'));
                return ds;

            }
            catch (Exception ex)  {
                if (cn.State != ConnectionState.Closed)
                {
                    cn.Close();
                }
                clsFunc fn = new clsFunc();

                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);
                fn.logger(1, "-".PadRight(100, '-'));
                return ds;
            }
        }


        /// <summary>
        /// Dataset che richiama la situazione di una sala
        /// </summary>
        /// <param name="numeroSala"></param>        

        [WebMethod(Description = "", EnableSession = false)]
        public DataSet getStatoSala(string numeroSala){

            // The connection string is set outside the try, so a missing entry fails before any
            // error handling and reaches the client as a fault.
            OleDbConnection cn = new OleDbConnection();
            cn.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings[1].ToString();

            DataSet ds = new DataSet();

            try{

                clsFunc fn = new clsFunc();
                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());
                // NUMERO=NUMERO is true for every row except those whose NUMERO is null, because a
                // comparison with null is not true in SQL; tables without a number are therefore
                // left out.
                string strSelectCommand  = "SELECT * FROM TABTAVOLI WHERE NUMERO=NUMERO AND CATEGORIA=? order by id";
                fn.logger(3, "Esportazione Completa stato Sala " + numeroSala);

                
                // OrdinaTblNumero "0" keeps the id order and "1" sorts by the numeric value of
                // NUMERO, so "2" comes before "10", whereas a text sort would put "10" first. A
                // missing setting throws and the catch returns an empty DataSet.
                if (System.Configuration.ConfigurationManager.AppSettings["OrdinaTblNumero"].ToString() == "0") {
                    fn.logger(3, "Ordinamento Tavoli per Nome");
                    strSelectCommand = "SELECT * FROM TABTAVOLI WHERE NUMERO=NUMERO AND CATEGORIA=? order by id";
                }
                if (System.Configuration.ConfigurationManager.AppSettings["OrdinaTblNumero"].ToString() == "1")
                {
                    fn.logger(3, "Ordinamento Tavoli per Numero");
                    strSelectCommand = "SELECT * FROM TABTAVOLI WHERE NUMERO=NUMERO AND CATEGORIA=? order by VAL(NUMERO)";
                }




                OleDbDataAdapter da = new OleDbDataAdapter(strSelectCommand, cn);
                da.SelectCommand.Parameters.AddWithValue("?", numeroSala ?? string.Empty);
                // Closing a connection that was never opened has no effect; Fill opens and closes
                // it by itself.
                cn.Close();
                da.MissingSchemaAction = MissingSchemaAction.AddWithKey;
                da.Fill(ds, "tabTavoli");
                fn.logger(4, ds.GetXml());
                fn.logger(3, "Clean GC");
                GC.Collect();
                GC.WaitForPendingFinalizers();
                fn.logger(3, "-".PadRight(100, '-'));
                return ds;
            }catch (Exception ex)
            {
                                
                if (cn.State != ConnectionState.Closed)
                {
                    cn.Close();
                }

                clsFunc fn = new clsFunc();
                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);
                fn.logger(1, "-".PadRight(100, '-'));
                return ds;
            }
        }

        /// <summary>
        /// Room layout for one room: every table of the room joined with the room's type settings
        /// and, per table, the number of covers already on its open bill. Unlike getStatoSala, the
        /// sort order comes from the caller instead of the config.
        /// </summary>
        [WebMethod(Description = "", EnableSession = false)]
        public DataSet getStatoSalaDetail(string numeroSala, string orderBy) {

            OleDbConnection cn = new OleDbConnection();
            cn.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings[1].ToString();

            DataSet ds = new DataSet();

            try {

                clsFunc fn = new clsFunc();
                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());

                // QTA_C sums the quantity of the article configured as COPERTO in tabExtra for
                // each account. The iif gives '0' when that sum is null or zero. The room number
                // is compared numerically, and VAL also turns the text category of each table into
                // a number.
                string strSelectCommand = "select d.*,a.NUMERO,a.DESCRIZIONE,c.TIPO,b.C_TYPE,c.VAL,b.C_T_TYPE,c.COD,iif(e.QTA_C,e.QTA_C,'0') as QTA_C\r\nfrom((((\r\ntabSale a\r\n    inner join t_r_sale b on a.NUMERO = b.C_SALA)\r\n    inner join t_t_sale c on b.C_TYPE = c.COD)\r\n\tinner join tabTavoli d on a.NUMERO = VAL(d.CATEGORIA))\r\n\tleft outer join\r\n    (\r\n        select sum(a.qta) as QTA_C, a.codConto from tabContitemp a  where a.codArt = (select VALORE1 from tabExtra where tipo = 'COPERTO' AND VALORE = '1') group by a.codConto\r\n\t) e on d.codiceConto = e.codConto)\r\nwhere 1 = 1\r\n    and a.NUMERO =VAL(?) order by d.id";
                fn.logger(3, "Esportazione Completa stato Sala " + numeroSala);


                // "0" sorts by id and "1" by the numeric value of the table number; any other
                // value keeps the default, which is the id order.
                if (orderBy == "0") {
                    fn.logger(3, "Ordinamento Tavoli per Nome");
                    strSelectCommand = "select d.*,a.NUMERO,a.DESCRIZIONE,c.TIPO,b.C_TYPE,c.VAL,b.C_T_TYPE,c.COD,iif(e.QTA_C,e.QTA_C,'0') as QTA_C\r\nfrom((((\r\ntabSale a\r\n    inner join t_r_sale b on a.NUMERO = b.C_SALA)\r\n    inner join t_t_sale c on b.C_TYPE = c.COD)\r\n\tinner join tabTavoli d on a.NUMERO = VAL(d.CATEGORIA))\r\n\tleft outer join\r\n    (\r\n        select sum(a.qta) as QTA_C, a.codConto from tabContitemp a  where a.codArt = (select VALORE1 from tabExtra where tipo = 'COPERTO' AND VALORE = '1') group by a.codConto\r\n\t) e on d.codiceConto = e.codConto)\r\nwhere 1 = 1\r\n    and a.NUMERO =VAL(?) order by d.id";
                }
                if (orderBy == "1")
                {
                    fn.logger(3, "Ordinamento Tavoli per Numero");

                    strSelectCommand = "select d.*,a.NUMERO,a.DESCRIZIONE,c.TIPO,b.C_TYPE,c.VAL,b.C_T_TYPE,c.COD,iif(e.QTA_C,e.QTA_C,'0') as QTA_C\r\nfrom((((\r\ntabSale a\r\n    inner join t_r_sale b on a.NUMERO = b.C_SALA)\r\n    inner join t_t_sale c on b.C_TYPE = c.COD)\r\n\tinner join tabTavoli d on a.NUMERO = VAL(d.CATEGORIA))\r\n\tleft outer join\r\n    (\r\n        select sum(a.qta) as QTA_C, a.codConto from tabContitemp a  where a.codArt = (select VALORE1 from tabExtra where tipo = 'COPERTO' AND VALORE = '1') group by a.codConto\r\n\t) e on d.codiceConto = e.codConto)\r\nwhere 1 = 1\r\n    and a.NUMERO =VAL(?) order by VAL(d.NUMERO)";
                }




                OleDbDataAdapter da = new OleDbDataAdapter(strSelectCommand, cn);
                da.SelectCommand.Parameters.AddWithValue("?", numeroSala ?? string.Empty);
                cn.Close();
                da.MissingSchemaAction = MissingSchemaAction.AddWithKey;
                da.Fill(ds, "tabTavoli");
                fn.logger(4, ds.GetXml());
                fn.logger(3, "Clean GC");
                GC.Collect();
                GC.WaitForPendingFinalizers();
                fn.logger(3, "-".PadRight(100, '-'));
                return ds;
            }
            catch (Exception ex) {
                if (cn.State != ConnectionState.Closed) {
                    cn.Close();
                }

                clsFunc fn = new clsFunc();
                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);
                fn.logger(1, "-".PadRight(100, '-'));
                return ds;
            }
        }

        /// <summary>
        /// Cached twin of getRoomStatus: ASP.NET keeps each room and order combination for 60
        /// seconds, so changes to tables show up with that delay.
        /// </summary>
        [WebMethod(CacheDuration = 60)]
        public roomStatus getRoomStatusCached(string numeroSala, string orderBy) {

            try {

                clsFunc fn = new clsFunc();

                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());

                var output = fn.getRoomStatus(numeroSala, orderBy);
                fn.logger(3, "-".PadRight(100, '-'));

                return output;

            } catch (Exception ex) {

                clsFunc fn = new clsFunc();

                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);
                fn.logger(1, "-".PadRight(100, '-'));

                return new roomStatus { status = new executionStatus { ERROR_CODE = 1, ERROR_DESCRIPTION = ex.Message } };

            }

        }

        /// <summary>
        /// Uncached room status built by clsFunc; errors become a roomStatus holding only an error
        /// status with code 1.
        /// </summary>
        [WebMethod(Description = "", EnableSession = false)]
        public roomStatus getRoomStatus(string numeroSala, string orderBy) {

            try {

                clsFunc fn = new clsFunc();

                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());

                var output = fn.getRoomStatus(numeroSala, orderBy);
                fn.logger(3, "-".PadRight(100, '-'));
                
                return output;

                
            } catch (Exception ex) {

                clsFunc fn = new clsFunc();

                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);
                fn.logger(1, "-".PadRight(100, '-'));

                return new roomStatus { status = new executionStatus { ERROR_CODE = 1, ERROR_DESCRIPTION = ex.Message } };

            }

        }

        /// <summary>
        /// Returns the tables whose number starts with the given text and whose numeric value is
        /// above zero. No try block, so errors reach the client as faults.
        /// </summary>
        [WebMethod(Description = "", EnableSession = false)]
        public DataSet getTavoliPerNumero(string numTavolo) {

            clsFunc fn = new clsFunc();
            fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());

            // VAL(NUMERO) > 0 leaves out tables whose name does not start with a positive number.
            // Example: "1" matches "1", "10" and "12 A", but not "Bar".
            string strSelectCommand = "SELECT * FROM TABTAVOLI WHERE 1=1 AND VAL(NUMERO) > 0 AND NUMERO like ? order by id";
            fn.logger(3, "Lettura Tavoli Numero " + numTavolo);

            OleDbConnection cn = new OleDbConnection();
            cn.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings[1].ToString();

            

            if (System.Configuration.ConfigurationManager.AppSettings["OrdinaTblNumero"].ToString() == "0")
            {
                fn.logger(3, "Ordinamento Tavoli per Nome");
                strSelectCommand = "SELECT * FROM TABTAVOLI WHERE 1=1 AND VAL(NUMERO) > 0 AND NUMERO like ? order by id";
            }
            if (System.Configuration.ConfigurationManager.AppSettings["OrdinaTblNumero"].ToString() == "1")
            {
                fn.logger(3, "Ordinamento Tavoli per Numero");
                strSelectCommand = "SELECT * FROM TABTAVOLI WHERE 1=1 AND VAL(NUMERO) > 0 AND NUMERO like ? order by VAL(NUMERO)";
            }




            OleDbDataAdapter da = new OleDbDataAdapter(strSelectCommand, cn);
            da.SelectCommand.Parameters.AddWithValue("?", numTavolo + "%");
            cn.Close();
            DataSet ds = new DataSet();
            da.MissingSchemaAction = MissingSchemaAction.AddWithKey;
            da.Fill(ds, "tabTavoli");
            fn.logger(4, ds.GetXml());
            fn.logger(3, "Clean GC");
            GC.Collect();
            GC.WaitForPendingFinalizers();
            fn.logger(3, "-".PadRight(100, '-'));
            return ds;
        }

        /// <summary>
        /// Returns the rooms numbered from 1 to 7, in number order; other rooms are not listed.
        /// Cached 120 seconds.
        /// </summary>
        [WebMethod(CacheDuration = 120)]
        public DataSet getElencoSale() {

            clsFunc fn = new clsFunc();
            fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());

            OleDbConnection cn = new OleDbConnection();
            cn.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings[1].ToString();

            DataSet ds = new DataSet();

            try
            {
                fn.logger(3, "Esportazione Completa elenco Sale");

                cn.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings[1].ToString();
                // Opening and closing here only tests the connection; Fill opens and closes it
                // again for the query itself.
                cn.Open();
                OleDbDataAdapter da = new OleDbDataAdapter("SELECT * FROM TABSALE where numero > 0  and numero <= 7 order by NUMERO", cn);
                cn.Close();
                da.MissingSchemaAction = MissingSchemaAction.AddWithKey;
                da.Fill(ds, "tabSale");
                fn.logger(3, "Clean GC");
                GC.Collect();
                GC.WaitForPendingFinalizers();

                fn.logger(3, "-".PadRight(100, '-'));
                return ds;
            }
            catch (Exception ex)
            {

                if (cn.State != ConnectionState.Closed)
                {
                    cn.Close();
                }

                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);
                fn.logger(1, "-".PadRight(100, '-'));
                return ds;
            }
        }

        #region Menu Cash Light

        /// <summary>
        /// Returns the full menu from clsFunc. Cached 120 seconds, so menu edits appear with up to
        /// two minutes of delay. Errors return a Menu with only ExecutionStatus set to -1.
        /// </summary>
        [WebMethod(CacheDuration = 120)]
        public Menu getMenu() {

            clsFunc fn = new clsFunc();

            try
            {

                fn.logger(3, "Esportazione Completa menu");

                return fn.getMenu();


            }
            catch (Exception ex) {

                clsFunc fnError = new clsFunc();

                fnError.logger(1, ex.Message);
                fnError.logger(3, ex.StackTrace);
                fnError.logger(1, "-".PadRight(100, '-'));

                return new Menu { ExecutionStatus = new executionStatus { ERROR_CODE = -1, ERROR_DESCRIPTION = ex.Message } };


            }

        }

        /// <summary>
        /// Returns the menu of variants from clsFunc, with the same caching and error shape as
        /// getMenu.
        /// </summary>
        [WebMethod(CacheDuration = 120)]
        public MenuVariation getMenuVariation() {
            
            clsFunc fn = new clsFunc();

            try
            {
                fn.logger(3, "Esportazione Completa menu varianti");

                return fn.getMenuVariation();


            }
            catch (Exception ex)
            {

                clsFunc fnError = new clsFunc();

                fnError.logger(1, ex.Message);
                fnError.logger(3, ex.StackTrace);
                fnError.logger(1, "-".PadRight(100, '-'));

                return new MenuVariation { ExecutionStatus = new executionStatus { ERROR_CODE = -1, ERROR_DESCRIPTION = ex.Message } };


            }


        }
        #endregion

        /// <summary>
        /// Runs the query text sent by the caller on database "1" or "2" and returns the rows in a
        /// table named customDataSet. Any other database value leaves the connection string empty
        /// and Fill fails, which returns the empty DataSet.
        /// </summary>
        [WebMethod]
        public DataSet getCuDetails(string qDesc, string dbN, string desc){

            clsFunc fn = new clsFunc();

            DataSet ds = new DataSet();
            OleDbConnection cn = new OleDbConnection();

            try {

                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());

                fn.logger(3, "Dettaglio Get Custom: " + desc);
                fn.logger(4, qDesc);
                fn.logger(4, "DB: " + dbN);

                if (dbN == "1") {
                    cn.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings[1].ToString();
                }
                if (dbN == "2") {
                    cn.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings[2].ToString();
                }

                OleDbDataAdapter da = new OleDbDataAdapter(qDesc, cn);
                // Add, rather than AddWithKey, creates the columns without reading key
                // information, so the result has no primary key.
                da.MissingSchemaAction = MissingSchemaAction.Add;
                da.Fill(ds, "customDataSet");

                fn.logger(4, ds.GetXml());

                if (cn.State != ConnectionState.Closed) {
                    cn.Close();
                }

                fn.logger(3, "-".PadRight(100, '-'));
                return ds;


            }
            catch (Exception ex) {

                fn.logger(1, ex.Message);
                if (cn.State != ConnectionState.Closed) {
                    cn.Close();
                }
                fn.logger(3, ex.StackTrace);
                fn.logger(1, "-".PadRight(100, '-'));
                return ds;

            }


        }

        /// <summary>
        /// Runs the command text sent by the caller on database "1" or "2" and returns "0|Comando
        /// completato su N elementi" with the affected row count, or "1|" and the error.
        /// </summary>
        [WebMethod(Description = "", EnableSession = false)]
        public string putCuDetails(string qDesc, string dbN, string desc) {

            clsFunc fn = new clsFunc();
            DataSet ds = new DataSet();
            OleDbConnection cn = new OleDbConnection();

            try {

                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());
                fn.logger(2, "Dettaglio PUT Custom: " + desc);
                fn.logger(4, qDesc);
                fn.logger(4, "DB: " + dbN);

                if (dbN == "1")
                {
                    cn.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings[1].ToString();
                }
                if (dbN == "2")
                {
                    cn.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings[2].ToString();
                }
                
                
                
                cn.Open();
                OleDbCommand cmd = new OleDbCommand(qDesc, cn);
                // ExecuteNonQuery returns the number of affected rows for INSERT, UPDATE and
                // DELETE, and -1 for other statements.
                int numInsert = cmd.ExecuteNonQuery();
                cn.Close();

                fn.logger(3, "Comando completato su " + numInsert.ToString() + " elementi");
                fn.logger(2, "-".PadRight(100, '-'));

                return "0|Comando completato su " + numInsert.ToString() + " elementi";

            }
            catch (Exception ex) {

                if (cn.State != ConnectionState.Closed) {
                    cn.Close();
                }

                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);
                fn.logger(1, "-".PadRight(100, '-'));
                return "1|" + ex.Message;
            }


        }
       
        /// <summary>
        /// Creates a sub-table for a table in a room by adding the next free letter to its base
        /// number, for example "12 C" after "12 A" and "12 B". A room may hold at most 30 tables.
        /// Returns "0|..." with the new name, or "1|" with the reason.
        /// </summary>
        [WebMethod]
        public string aggiungiSubTbl(string numeroTavolo, int numeroTavoliInSala, string salaInUso){

            clsFunc fn = new clsFunc();

            string output = string.Empty;

            OleDbConnection cn = new OleDbConnection();

            try
            {

                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());
                cn.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings[1].ToString();
                cn.Open();

                fn.logger(2, "Richiesta Creazione Sotto Tavolo di Tavolo " + numeroTavolo + " in Sala " + salaInUso);

                
                // A count below 30 from the client is checked against the database; a count of 30
                // or more is trusted as sent and refused without a query.
                if (numeroTavoliInSala < 30) {
                    fn.logger(3, "Numero Tavoli Sala passati in input " + numeroTavoliInSala + " verifico su DB");
                    OleDbCommand cmdnum = new OleDbCommand("SELECT count(1) FROM TABTAVOLI WHERE CATEGORIA =?", cn);
                    cmdnum.Parameters.AddWithValue("?", salaInUso ?? string.Empty);
                    fn.logger(4, cmdnum.CommandText);
                    OleDbDataReader rnum = cmdnum.ExecuteReader();
                    while (rnum.Read()) {
                        numeroTavoliInSala = int.Parse(rnum[0].ToString());
                    }
                    rnum.Close();
                }
                
                if (numeroTavoliInSala >= 30) {
                    fn.logger(2, "Numero Massimo tavoli (" + numeroTavoliInSala.ToString() + ") per Sala Raggiunto");
                    cn.Close();
                    return "1|Numero Massimo tavoli (" + numeroTavoliInSala.ToString() + ") per Sala Raggiunto";
                }
                
                string baseTblName = numeroTavolo;
                // A name that is already a sub-table keeps only its base: "12 B" becomes "12", so
                // a sub-table of a sub-table is numbered under the same base.
                if (numeroTavolo.Contains(" ")) {
                    baseTblName = numeroTavolo.Split(' ')[0].ToString().Trim();
                }
                // 65 is the character code of "A", the letter used when the base table has no
                // sub-table yet.
                int idxChar = 65;
                OleDbCommand cmd = new OleDbCommand("SELECT NUMERO FROM TABTAVOLI WHERE NUMERO LIKE ? ORDER BY NUMERO", cn);
                // Matches names made of the base, a space and anything after it. Example: base
                // "12" matches "12 A" and "12 B" but not "120".
                cmd.Parameters.AddWithValue("?", baseTblName + " %");
                fn.logger(4, cmd.CommandText);
                OleDbDataReader r = cmd.ExecuteReader();
                while (r.Read()) {
                    fn.logger(3, "Presente Tavolo " + r[0].ToString());
                    // Each existing suffix must be exactly one character, otherwise char.Parse
                    // throws and the request ends in the catch. Rows come sorted by name, so the
                    // last letter read plus one is the next free letter: after "12 A" and "12 B",
                    // 66 + 1 = 67 gives "C".
                    idxChar = char.Parse(r[0].ToString().Split(' ')[1].ToString());
                    idxChar = idxChar + 1;
                }
                r.Close();
                string newTableName = baseTblName + " " + System.Convert.ToChar(idxChar).ToString();
                fn.logger(3, "Creazione Nuovo Tavolo " + newTableName);

               

                    OleDbCommand cmdIns = new OleDbCommand("INSERT INTO TABTAVOLI (NUMERO,VALORE,CATEGORIA,UTILIZZATO) " +
                                "VALUES(?,'0,00',?,'0')", cn);
                    // Carriage returns are removed from the name in case the client's table number
                    // carried one.
                    cmdIns.Parameters.AddWithValue("?", newTableName.Replace("\r", ""));
                    cmdIns.Parameters.AddWithValue("?", salaInUso ?? string.Empty);


                    fn.logger(4, cmdIns.CommandText);
                    cmdIns.ExecuteNonQuery();
                                

                
                cn.Close();
                fn.logger(3, "Tavolo " + newTableName + " Inserito in Sala " + salaInUso);

                output = "0|Tavolo " + newTableName + " Inserito in Sala " + salaInUso;
                fn.logger(2, "-".PadRight(100, '-'));
                return output;

            }
            catch (Exception ex)
            {
                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);

                output = "1|" + ex.Message;
                if (cn.State != ConnectionState.Closed)
                {
                    cn.Close();
                }
                fn.logger(2, "-".PadRight(100, '-'));

                return output;

            }

        }

        /// <summary>
        /// Looks up an operator by the code entered at login and returns the matching row of
        /// TABOPERATORI. Cached 120 seconds per code, version and client type.
        /// </summary>
        [WebMethod(CacheDuration = 120)]
        public DataSet trovaOperatore(string codiceOperatore, string versioneSoftwareClient, string tipo) {

            clsFunc fn = new clsFunc();

            DataSet ds = new DataSet();
            OleDbConnection cn = new OleDbConnection();

            try {

                string strComSel = string.Empty;
                string pwCam = string.Empty;

                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());

                clsControlli fncnt = new clsControlli();
                fn.logger(2, "Login Operatore da software client " + tipo + " versione: " + versioneSoftwareClient);

                // The status string's first field is "1" when the software is enabled and "0" when
                // it is not.
                string ctrlAbilitazioneSw = fncnt.getSoftwareStatus();

                // A client of type "Cassa" is always let through, whatever the software status
                // says.
                if (tipo == "Cassa")
                {
                    ctrlAbilitazioneSw = "1|Abilitazione Per Cassa";
                }

                if (ctrlAbilitazioneSw.Split('|')[0].ToString() == "0")
                {
                    fn.logger(1, "Software " + tipo + " versione " + versioneSoftwareClient + " non attivo!");
                    fn.logger(2, "Estrazione DataSet Vuoto");
                    strComSel = "SELECT * FROM TABOPERATORI WHERE TRIM(PWCAM)=?";
                    // With the software disabled, the password compared is the current time to the
                    // minute, so, as the log says, no operator is normally found and the DataSet
                    // comes back empty.
                    pwCam = DateTime.Now.ToString("ddMMyyyyHHmm");
                }
                else if (ctrlAbilitazioneSw.Split('|')[0].ToString() == "1"){

                    strComSel = "SELECT * FROM TABOPERATORI WHERE TRIM(PWCAM)=?";
                    // PWCAM is trimmed in SQL but the input is not, so spaces around the entered
                    // code make the match fail.
                    pwCam = codiceOperatore ?? string.Empty;
                }

                
                fn.logger(3, "Esportazione dettaglio Operatore");

                cn.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings[1].ToString();
                OleDbDataAdapter da = new OleDbDataAdapter(strComSel, cn);
                da.SelectCommand.Parameters.AddWithValue("?", pwCam);
                da.MissingSchemaAction = MissingSchemaAction.AddWithKey;
                da.Fill(ds, "tabOperatori");
                
                fn.logger(3, "Clean GC");
                GC.Collect();
                GC.WaitForPendingFinalizers();


                fn.logger(2, "-".PadRight(100, '-'));
                
                return ds;

            }
            catch (Exception ex) {

                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);
                fn.logger(1, "-".PadRight(100, '-'));

                return ds;

            }
        }

        /// <summary>
        /// Takes over the club-mode lines stored for a customer under TIPO "13-" plus the customer
        /// code. It returns them grouped and relabelled with the real account code, moves their
        /// variants to that account, and deletes the lines from TABCONTITEMP. After this call the
        /// lines exist only in the returned DataSet, so a second call finds nothing.
        /// </summary>
        [WebMethod(EnableSession = false)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public DataSet getContoClubDetail(string customerCode, string codConto) {

            
            clsFunc fn = new clsFunc();

            DataSet ds = new DataSet();
            OleDbConnection cn = new OleDbConnection();

            try {

                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());
                // unico dataset


                string strSelectCommand = @"SELECT 
max(tabContiTemp.id) as ID,
sum(tabContiTemp.qta) as qta, 
codArt,
ART,
DESCRIZIONE,
prezzo,
sum(tabContiTemp.prezzoTotale) as prezzoTotale,
iva,
codConto,
date() as data,
NTAVOLO,
CODCAM,
TIPO,
STATOTAVOLO,
codCassa,
PRINTSTATE,
IDMOVIMENTO,
VARIANTI,
T_ID
FROM TABCONTITEMP 
WHERE TIPO=?
        group by prezzo,codArt,art,descrizione,iva,codConto,nTavolo,codCam,tipo,statoTavolo,codCassa,printState,idMovimento,varianti,t_id
        ORDER BY 1";

                fn.logger(3, "Esportazione dettaglio articoli da pagare per modo club su customer " + customerCode);

                cn.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings[1].ToString();
                OleDbDataAdapter da = new OleDbDataAdapter(strSelectCommand, cn);
                // The customer's lines are found by TIPO "13-" plus the code, for example "13-42"
                // for customer 42.
                da.SelectCommand.Parameters.AddWithValue("?", "13-" + customerCode);
                da.MissingSchemaAction = MissingSchemaAction.AddWithKey;
                da.Fill(ds, "tabContiTemp");

                // from codCli 13-<cliente> to codConto effettivo (passato come input) per evitare problemi aggiornamento a posteriori
                // dell'unione del conto temp in tabconti						
                fn.logger(4, "Creazione lista codici conto");
                // Column 8 of the grouped query is codConto; the distinct values are the temporary
                // account codes whose variants must be moved.
                var uniqueIdConto = ds.Tables[0].Rows.OfType<System.Data.DataRow>().ToList().Select(dr => dr.Field<string>(8)).Distinct().ToList();
                // The account code is only rewritten in the returned rows; the database rows are
                // deleted below, not updated.
                ds.Tables[0].Rows.OfType<DataRow>().ToList().ForEach(r => r["codConto"] = codConto);


                // The adapter has already closed the connection after Fill, so it is opened again
                // for the updates and the delete.
                cn.Open();
                // aggiorna in tab_conti_varianti movimenti relativi a vecchio codiceConto 
                foreach (var x in uniqueIdConto) {
                    fn.logger(3, "Aggiorno codice conto movimenti varianti da " + x + " a " + codConto);
                    // Each temporary account's variant rows are moved to the real account before
                    // the temporary lines are deleted, so no variant is left pointing at a removed
                    // account.
                    using (var cmd = new OleDbCommand("update tab_conti_varianti set codconto=? where codconto=?", cn))
                    {
                        cmd.Parameters.AddWithValue("?", codConto ?? string.Empty);
                        cmd.Parameters.AddWithValue("?", x ?? string.Empty);
                        int updCmdTC = cmd.ExecuteNonQuery();
                        fn.logger(3, String.Format("Aggiornate {0} righe", updCmdTC));
                    }
                }
                string query = "DELETE FROM TABCONTITEMP WHERE TIPO = ?";
                fn.logger(3, "Cancellazione tab temp per TIPO [13-" + customerCode + "]");
                using (OleDbCommand cmdD = new OleDbCommand(query, cn))
                {
                    cmdD.Parameters.AddWithValue("?", "13-" + customerCode);
                    int delCmdTCt = cmdD.ExecuteNonQuery();
                    fn.logger(3, String.Format("Eliminate {0} righe", delCmdTCt));
                }

                fn.logger(4, ds.GetXml());
                fn.logger(3, "-".PadRight(100, '-'));

                cn.Close();
                
                return ds;


            }
            catch (Exception ex) {
                if (cn.State != ConnectionState.Closed) {
                    cn.Close();
                }

                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);
                fn.logger(1, "-".PadRight(100, '-'));

                return ds;

            }


        }

        /// <summary>
        /// Returns the open lines of one account at one table, with identical lines merged.
        /// Example: two rows of quantity 1 with the same article, price, movement and other grouped
        /// fields become one row with qty 2, their totals summed and the higher ID kept.
        /// </summary>
        [WebMethod(Description = "", EnableSession = false)]
        public DataSet getContoDetail(string nConto, string nTavolo) {

            clsFunc fn = new clsFunc();

            DataSet ds = new DataSet();
            OleDbConnection cn = new OleDbConnection();

            try {
                
                
                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());

                // date() returns the current date, so the data column of the result is the time of
                // the query, not the time the lines were added.
                string strSelectCommand = @"SELECT 
max(tabContiTemp.id) as ID,
sum(tabContiTemp.qta) as qta, 
codArt,ART,DESCRIZIONE,
prezzo,
sum(tabContiTemp.prezzoTotale) as prezzoTotale,
iva,
codConto,date() as data,
NTAVOLO,
CODCAM,
TIPO,
STATOTAVOLO,
codCassa,
PRINTSTATE,
IDMOVIMENTO,
VARIANTI,
T_ID
FROM TABCONTITEMP 
WHERE CODCONTO=? AND NTAVOLO =?
group by prezzo,codArt,art,descrizione,iva,codConto,nTavolo,codCam,tipo,statoTavolo,codCassa,printState,idMovimento,varianti,t_id
ORDER BY 1";


                fn.logger(3, "Esportazione dettaglio Conto Tavolo " + nTavolo);

                cn.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings[1].ToString();
                OleDbDataAdapter da = new OleDbDataAdapter(strSelectCommand, cn);
                da.SelectCommand.Parameters.AddWithValue("?", nConto ?? string.Empty);
                da.SelectCommand.Parameters.AddWithValue("?", nTavolo ?? string.Empty);
                da.MissingSchemaAction = MissingSchemaAction.AddWithKey;
                da.Fill(ds, "tabContiTemp");

                fn.logger(4, ds.GetXml());
                fn.logger(3, "-".PadRight(100, '-'));
                return ds;

            }
            catch (Exception ex) {

                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);
                fn.logger(1, "-".PadRight(100, '-'));
                return ds;

            }
        }

        /// <summary>
        /// Returns one table's record and its reservation fields, all as text, plus EXPORT_CODE and
        /// EXPORT_DESCRIPTION columns that carry the outcome inside the DataSet itself.
        /// </summary>
        [WebMethod(Description = "", EnableSession = false)]
        public DataSet getTblDetail(string nTavolo){

            clsFunc fn = new clsFunc();

            DataSet ds = new DataSet();
            DataTable Table = new DataTable("tblDetails");

            OleDbConnection cn = new OleDbConnection();
            // Set before the try, so a missing connection-string entry reaches the client as a
            // fault rather than as an EXPORT_CODE row.
            cn.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings[1].ToString();
            

            try
            {


                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());

                // The left join gives one row per reservation for that table and one row with
                // empty reservation fields when it has none; an unknown table number gives no row
                // at all.
                string strSelectCommand = @"SELECT a.ID,a.NUMERO,a.DESCRIZIONE,a.VALORE,a.STATO,a.IMMAGINE,a.CATEGORIA,a.CODICECONTO,a.UTILIZZATO,a.TESTOPRECONTO,a.OPN_EDIT,a.OPC_EDIT,a.TIMESTAMP_EDIT,a.TYPE_EDIT,a.C_X,a.C_Y,a.D_W,a.D_H,b.RESERVATION_TIME,b.RESERVATION_DAY,b.RESERVATION_GUEST,b.RESERVATION_ADDRESS,b.RESERVATION_MOBILE,b.RESERVATION_NOTE,b.RESERVATION_MAIL,b.TIMESTAMP_CREATION,b.TIMESTAMP_UPDATE,b.CREATOR_OWNER,b.RESERVATION_STATUS
                FROM TABTAVOLI a
LEFT OUTER JOIN TAB_RESERVATIONS b on a.NUMERO = b.TABLE_NUM
WHERE a.NUMERO=?";
                

                                
                fn.logger(4, "Creazione DataSet Dettagli Tavolo");
                Table.Columns.Add(new DataColumn("ID", typeof(String)));
                Table.Columns.Add(new DataColumn("NUMERO", typeof(String)));
                Table.Columns.Add(new DataColumn("DESCRIZIONE", typeof(String)));
                Table.Columns.Add(new DataColumn("VALORE", typeof(String)));
                Table.Columns.Add(new DataColumn("STATO", typeof(String)));
                Table.Columns.Add(new DataColumn("IMMAGINE", typeof(String)));
                Table.Columns.Add(new DataColumn("CATEGORIA", typeof(String)));
                Table.Columns.Add(new DataColumn("CODICECONTO", typeof(String)));
                Table.Columns.Add(new DataColumn("UTILIZZATO", typeof(String)));
                Table.Columns.Add(new DataColumn("TESTOPRECONTO", typeof(String)));
                Table.Columns.Add(new DataColumn("OPN_EDIT", typeof(String)));
                Table.Columns.Add(new DataColumn("OPC_EDIT", typeof(String)));
                Table.Columns.Add(new DataColumn("TIMESTAMP_EDIT", typeof(String)));
                Table.Columns.Add(new DataColumn("TYPE_EDIT", typeof(String)));
                Table.Columns.Add(new DataColumn("C_X", typeof(String)));
                Table.Columns.Add(new DataColumn("C_Y", typeof(String)));
                Table.Columns.Add(new DataColumn("D_W", typeof(String)));
                Table.Columns.Add(new DataColumn("D_H", typeof(String)));
                Table.Columns.Add(new DataColumn("RESERVATION_TIME", typeof(String)));
                Table.Columns.Add(new DataColumn("RESERVATION_DAY", typeof(String)));
                Table.Columns.Add(new DataColumn("RESERVATION_GUEST", typeof(String)));
                Table.Columns.Add(new DataColumn("RESERVATION_ADDRESS", typeof(String)));
                Table.Columns.Add(new DataColumn("RESERVATION_MOBILE", typeof(String)));
                Table.Columns.Add(new DataColumn("RESERVATION_NOTE", typeof(String)));
                Table.Columns.Add(new DataColumn("RESERVATION_MAIL", typeof(String)));
                Table.Columns.Add(new DataColumn("TIMESTAMP_CREATION", typeof(String)));
                Table.Columns.Add(new DataColumn("TIMESTAMP_UPDATE", typeof(String)));
                Table.Columns.Add(new DataColumn("CREATOR_OWNER", typeof(String)));
                Table.Columns.Add(new DataColumn("RESERVATION_STATUS", typeof(String)));
                Table.Columns.Add(new DataColumn("EXPORT_CODE", typeof(String)));
                Table.Columns.Add(new DataColumn("EXPORT_DESCRIPTION", typeof(String)));

                fn.logger(3, "Esportazione dettaglio Tavolo " + nTavolo);
                fn.logger(4, "Apro connessione Database");
                cn.Open();
                OleDbCommand cmd = new OleDbCommand(strSelectCommand, cn);
                cmd.Parameters.AddWithValue("?", nTavolo ?? string.Empty);
                OleDbDataReader r = cmd.ExecuteReader();
                while (r.Read())
                {
                    DataRow dr = Table.NewRow();
                    dr["ID"] = r[0].ToString();
                    dr["NUMERO"] = r[1].ToString();
                    dr["DESCRIZIONE"] = r[2].ToString();
                    dr["VALORE"] = r[3].ToString();
                    dr["STATO"] = r[4].ToString();
                    dr["IMMAGINE"] = r[5].ToString();
                    dr["CATEGORIA"] = r[6].ToString();
                    dr["CODICECONTO"] = r[7].ToString();
                    dr["UTILIZZATO"] = r[8].ToString();
                    dr["TESTOPRECONTO"] = r[9].ToString();
                    dr["OPN_EDIT"] = r[10].ToString();
                    dr["OPC_EDIT"] = r[11].ToString();
                    dr["TIMESTAMP_EDIT"] = r[12].ToString();
                    dr["TYPE_EDIT"] = r[13].ToString();
                    dr["C_X"] = r[14].ToString();
                    dr["C_Y"] = r[15].ToString();
                    dr["D_W"] = r[16].ToString();
                    dr["D_H"] = r[17].ToString();
                    dr["RESERVATION_TIME"] = r[18].ToString();
                    dr["RESERVATION_DAY"] = r[19].ToString();
                    dr["RESERVATION_GUEST"] = r[20].ToString();
                    dr["RESERVATION_ADDRESS"] = r[21].ToString();
                    dr["RESERVATION_MOBILE"] = r[22].ToString();
                    dr["RESERVATION_NOTE"] = r[23].ToString();
                    dr["RESERVATION_MAIL"] = r[24].ToString();
                    dr["TIMESTAMP_CREATION"] = r[25].ToString();
                    dr["TIMESTAMP_UPDATE"] = r[26].ToString();
                    dr["CREATOR_OWNER"] = r[27].ToString();
                    dr["RESERVATION_STATUS"] = r[28].ToString();
                    // Successful rows carry EXPORT_CODE "0"; if the table does not exist, the
                    // DataSet holds an empty table and no status row.
                    dr["EXPORT_CODE"] = "0";
                    dr["EXPORT_DESCRIPTION"] = "Completed";
                    Table.Rows.Add(dr);
                }
                r.Close();
                cn.Close();

                ds.Tables.Add(Table);
                
                fn.logger(4, ds.GetXml());
                fn.logger(3, "-".PadRight(100, '-'));
                return ds;
            }
            catch (Exception ex) {

                if (cn.State != ConnectionState.Closed) {
                    cn.Close();
                }

                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);

                // On error a row with only EXPORT_CODE "1" and the message is added after any rows
                // already read, so the client finds the error in the same table.
                DataRow dr = Table.NewRow();
                dr["EXPORT_CODE"] = "1";
                dr["EXPORT_DESCRIPTION"] = ex.Message;
                Table.Rows.Add(dr);
                ds.Tables.Add(Table);
                fn.logger(4, ds.GetXml());

                fn.logger(1, "-".PadRight(100, '-'));
                return ds;
            }

        }

        /// <summary>
        /// Returns bill details through clsFunc for the given id, type and database. There is no
        /// try block, so failures reach the client as SOAP faults.
        /// </summary>
        [WebMethod]
        public billData getBillDetails(string id, string type, string dbN, string desc) {

            clsFunc fn = new clsFunc();
            fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());

            fn.logger(3, "Dettaglio Get Custom: " + desc);
            fn.logger(3, "DB: " + dbN);



            return fn.getBillDetails(id,type, dbN, desc);


        }

        /// <summary>
        /// Returns the number of the active price list, read from listinoAttivo.ct in the first
        /// folder of the pathListini setting. Cached 60 seconds.
        /// </summary>
        [WebMethod(CacheDuration = 60)]
        public string getListino(){

            string s;
            // "1" is returned when the file is empty or cannot be read.
            string c = "1";

            clsFunc fn = new clsFunc();

            try
            {
                fn.logger(2, "Rilevo Listino Utilizzato");
                System.IO.StreamReader listinoStatus = new System.IO.StreamReader(System.Configuration.ConfigurationManager.AppSettings["pathListini"].ToString().Split('|')[0].ToString() + @"\listinoAttivo.ct");
                // Each line is split on ";" and its second field taken, so the last line wins.
                // Example: "LISTINO;3" gives "3". A line without ";" throws, and the last value
                // read before it is returned.
                while ((s = listinoStatus.ReadLine()) != null)
                {
                    string[] st = s.Split(';');
                    c = st[1].ToString();
                    fn.logger(3, "Listino Utilizzato " + st[1].ToString());
                }
                listinoStatus.Close();

                fn.logger(2, "-".PadRight(100, '-'));
                return c;
            }
            catch (Exception ex)
            {
                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);

                fn.logger(2, "-".PadRight(100, '-'));
                return c;
            }
        }

        /// <summary>
        /// Locks or unlocks a table for editing and returns the number of rows updated. "occupa"
        /// sets UTILIZZATO '1' with the operator's name, code, edit type and time; "libera" clears
        /// them. Any other value leaves the command empty, execution fails and 0 is returned.
        /// </summary>
        [WebMethod(Description = "", EnableSession = false)]
        public int setStatoUtilizzoTbl(string statoUtilizzo, string nTavolo,string codOperatore, string nomeOperatore, string typeEdit){

            
            string strConn = string.Empty;
            int nTblUpdate = 0;

            OleDbConnection cn = new OleDbConnection();

            clsFunc fn = new clsFunc();

            try
            {
                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());

                if (statoUtilizzo == "occupa")
                {

                    // The edit time is written as a literal text in day/month/year
                    // hour.minute.second form, not as a parameter.
                    strConn = "UPDATE TABTAVOLI SET UTILIZZATO = '1', OPN_EDIT =?, OPC_EDIT =?, TYPE_EDIT=?, TIMESTAMP_EDIT='"+DateTime.Now.ToString("dd/MM/yyyy HH.mm.ss")+"' WHERE NUMERO=?";

                }
                if (statoUtilizzo == "libera") {
                    strConn = "UPDATE TABTAVOLI SET UTILIZZATO = '0', OPN_EDIT ='', OPC_EDIT ='', TYPE_EDIT='', TIMESTAMP_EDIT='' WHERE NUMERO=?";
                }

                fn.logger(3, "Imposta stato " + statoUtilizzo + " a  Tavolo " + nTavolo);

                cn.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings[1].ToString();
                cn.Open();
                OleDbCommand cmd = new OleDbCommand(strConn, cn);
                // Only "occupa" has the three operator placeholders, so they are bound first and
                // the table number last, following their order in the SQL.
                if (statoUtilizzo == "occupa")
                {
                    cmd.Parameters.AddWithValue("?", nomeOperatore ?? string.Empty);
                    cmd.Parameters.AddWithValue("?", codOperatore ?? string.Empty);
                    cmd.Parameters.AddWithValue("?", typeEdit ?? string.Empty);
                }
                cmd.Parameters.AddWithValue("?", nTavolo ?? string.Empty);
                fn.logger(4, cmd.CommandText);
                nTblUpdate = cmd.ExecuteNonQuery();
                cn.Close();

                fn.logger(3, "-".PadRight(100, '-'));

                return nTblUpdate;

            }
            catch (Exception ex)
            {
                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);
                fn.logger(1, "-".PadRight(100, '-'));

                return nTblUpdate;
            }
            finally {
                // Closing a connection that is already closed does nothing, so this second Close
                // after the one in the try is harmless.
                cn.Close();
            }

        }
        
        /// <summary>
        /// Stores a table's total, state and account code, and at the same time clears its edit
        /// lock and editor fields. Returns the number of rows updated, or 0 on failure.
        /// </summary>
        [WebMethod(Description = "", EnableSession = false)]
        public int setStatoTbl(string statoTavolo, string nConto, string nTavolo, int nArticliConto, string valoreConto) {


            string strConn = string.Empty;
            int nTblUpdate = 0;

            

            OleDbConnection cn = new OleDbConnection();
            clsFunc fn = new clsFunc();

            try
            {
                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());

                strConn = "UPDATE TABTAVOLI SET VALORE=?, STATO=?, CODICECONTO =?, UTILIZZATO = '0', OPN_EDIT ='', OPC_EDIT ='', TYPE_EDIT='', TIMESTAMP_EDIT='' WHERE NUMERO=?";

                fn.logger(3, "Imposta stato " + statoTavolo + " a  Tavolo " + nTavolo);

                cn.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings[1].ToString();
                cn.Open();
                OleDbCommand cmd = new OleDbCommand(strConn, cn);
                // Four placeholders, bound in SQL order: VALORE, STATO, CODICECONTO, then NUMERO
                // in the WHERE.
                cmd.Parameters.AddWithValue("?", valoreConto ?? string.Empty);
                cmd.Parameters.AddWithValue("?", statoTavolo ?? string.Empty);
                cmd.Parameters.AddWithValue("?", nConto ?? string.Empty);
                cmd.Parameters.AddWithValue("?", nTavolo ?? string.Empty);
                fn.logger(4, cmd.CommandText);
                nTblUpdate = cmd.ExecuteNonQuery();
                cn.Close();

                fn.logger(3, "-".PadRight(100, '-'));

                return nTblUpdate;

            }
            catch (Exception ex)
            {

                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);
                fn.logger(1, "-".PadRight(100, '-'));

                if (cn.State != ConnectionState.Closed)
                {
                    cn.Close();
                }

                return nTblUpdate;

            }

        }

        /// <summary>
        /// Reads one setting from the Cassa.exe config. On failure, including an unknown key, the
        /// exception message is returned in place of the value, so callers cannot tell the two
        /// apart by type. Cached 60 seconds per name.
        /// </summary>
        [WebMethod(CacheDuration = 60)]
        public string getParametroConfigCassa(string parametro) {

            string strParametro = string.Empty;
            clsFunc fn = new clsFunc();

            try {

                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());
                fn.logger(2, "Rilevo Parametro su Config Cassa " + parametro);

                string appname;
                appname = System.Configuration.ConfigurationManager.AppSettings["pathGarlalinCashLight"].ToString() + @"\Cassa.exe";
                System.Configuration.Configuration cnf = System.Configuration.ConfigurationManager.OpenExeConfiguration(appname);


                strParametro = cnf.AppSettings.Settings[parametro].Value.ToString();
                fn.logger(2, "-".PadRight(100, '-'));
                return strParametro;

            }
            catch (Exception ex) {

                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);

                fn.logger(2, "-".PadRight(100, '-'));
                return ex.Message;

            }
        }
        
        /// <summary>
        /// Reads one setting from this service's own config; an unknown key throws and its message
        /// is returned as if it were the value.
        /// </summary>
        [WebMethod(CacheDuration = 60)]
        public string getParametroConfigWS(string parametro) {

            string strParametro = string.Empty;
            clsFunc fn = new clsFunc();

            try {

                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());
                fn.logger(2, "Rilevo Parametro su Config WS " + parametro);

                strParametro = System.Configuration.ConfigurationManager.AppSettings[parametro].ToString();
                
                fn.logger(2, "-".PadRight(100, '-'));
                return strParametro;
            }
            catch (Exception ex) {

                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);
                fn.logger(2, "-".PadRight(100, '-'));
                return ex.Message;
            }
        }



        /// <summary>
        /// Replaces the open lines of an account at a table with the rows sent by the client: all
        /// existing lines for that pair are deleted, then every row is inserted. Returns "0|Righe
        /// Inserite N".
        /// </summary>
        [WebMethod(Description = "", EnableSession = false)]
        public string inserisciInTabTemp(string nConto, string nTavolo, DataSet dts) {

            clsFunc fn= new clsFunc();

            OleDbConnection cn = new OleDbConnection();

            

            try {

                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());
                cn.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings[1].ToString();
                cn.Open();
                int c = 0;
                int d = 0;

                fn.logger(3, "Aggiornamento Dettaglio Conto " + nConto + " Tavolo " + nTavolo + " in TabContiTemp");

                fn.logger(3, "Cancello Conto in TabTemp " + nConto + " Tavolo " + nTavolo);
                // The delete and the inserts are separate statements; if an insert fails, the
                // lines deleted here are not restored.
                string strCom = "DELETE * FROM TABCONTITEMP WHERE CODCONTO =? AND NTAVOLO = ?";
                
                OleDbCommand cmd = new OleDbCommand(strCom, cn);
                cmd.Parameters.AddWithValue("?", nConto ?? string.Empty);
                cmd.Parameters.AddWithValue("?", nTavolo ?? string.Empty);
                fn.logger(4, cmd.CommandText);
                d = cmd.ExecuteNonQuery();
                


                fn.logger(3, "Inserimento Dettagli Conto in TabTemp per Conto: " + nConto + " al Tavolo: " + nTavolo);

                fn.logger(4, dts.GetXml());
                foreach (DataRow dr in dts.Tables[0].Rows) {
                    string varCC = "0";
                    // A PRINTSTATE of "-1" from the client is stored as "0", the same mapping as
                    // in moveItemToTable.
                    if (dr[15].ToString() == "-1")
                    {
                        varCC = "0";
                    }
                    else {
                        varCC = dr[15].ToString();
                    }
                    strCom = "INSERT INTO TABCONTITEMP " +
                                    "(QTA,CODART,ART,DESCRIZIONE,PREZZO,PREZZOTOTALE,IVA,CODCONTO,DATA,NTAVOLO,"+
                                    "codCam,TIPO,STATOTAVOLO,CODCASSA,PRINTSTATE,IDMOVIMENTO,VARIANTI,T_ID)" +
                                    " VALUES(?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?)";

                    OleDbCommand cmd1 = new OleDbCommand(strCom, cn);
                    // Columns 1 to 18 fill the INSERT in placeholder order; column 0 is skipped.
                    // Unlike moveItemToTable, the account and table come from the row itself,
                    // columns 8 and 10, not from the arguments.
                    AddTextParameters(cmd1, dr[1].ToString(), dr[2].ToString(), dr[3].ToString(), dr[4].ToString(), dr[5].ToString(), dr[6].ToString(), dr[7].ToString(), dr[8].ToString(), dr[9].ToString(), dr[10].ToString(),
                                      dr[11].ToString(), dr[12].ToString(), dr[13].ToString(), dr[14].ToString(), varCC, dr[16].ToString(), dr[17].ToString(), dr[18].ToString());
                    fn.logger(4, cmd1.CommandText);
                    cmd1.ExecuteNonQuery();
                    c = c+1;
                }
                cn.Close();

                fn.logger(3, "Cancellate " + d + " righe");
                fn.logger(3, "Inserite "+c+" righe");

                fn.logger(2, "-".PadRight(100, '-'));
                return "0|Righe Inserite " + c;


            }
            catch (Exception ex){

                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);

                if (cn.State != ConnectionState.Closed) {
                    cn.Close();
                }
                fn.logger(1, "-".PadRight(100, '-'));
                return "1|"+ ex.Message;
            }
        }

        /// <summary>
        /// Checks and updates stock when an article is sold ("scarico") or loaded ("carico"). It
        /// works at two levels: the article's own stock in TABARTICOLI and the stock of its
        /// ingredients in tab_db_materieprime. Returns "code|message", where 0 is fine, 2 is a
        /// low-stock warning, 3 means an ingredient runs out with this sale, and 1 blocks the sale.
        /// </summary>
        [WebMethod(Description = "", EnableSession = false)]
        public string gestioneMagazzino(string codice, string tipologia, int qta, string descAreticolo){

            OleDbConnection cn = new OleDbConnection();
            garlalinClassLib.clsLanguage lang = new garlalinClassLib.clsLanguage();
            clsFunc fn = new clsFunc();

            string msg = string.Empty;

            try
            {

                
                

                // Only the first line of the article description is used in the messages.
                descAreticolo = descAreticolo.Split('\n')[0].ToString();

                bool usaGestioneQta=false;  // parametro che definisce se utilizzare la gestione a quantità
                bool gestioneIngredienti=false; // parametro che definisce se utilizzare la gestione a quantità negli ingredienti
                
                int qtaArticolo = 0;
                
                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString() );

                // Returned when no stock rule applies, for example when stock tracking is off and
                // the article has no ingredients with a quantity.
                string Output = "0|Nessuna gestione magazzino";

                fn.logger(3, "Rilevo lingua di sistema server");
                System.Configuration.Configuration cnf = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationManager.AppSettings["pathGarlalinCashLight"].ToString() + "\\Cassa.exe");
                string appLang = cnf.AppSettings.Settings["appLang"].Value.ToString();
                fn.logger(4, "Lingua di sistema server " + appLang);

                fn.logger(2, "Calcolo Giacenza Per Gestione Magazzino in modalità "+tipologia+" di Quantità:"+qta+ " Descrizione Articolo:" +descAreticolo);

                // Reads the article's current stock, minimum stock and ingredient list; these
                // values drive every decision below.
                itemStockWarehouse item = fn.getItemStockWarehouse(codice);

                fn.logger(3, string.Format( "Codice Articolo {0} - Giacenza: {1} - Giacenza Minima: {2} - Quantità {3}: {4}", codice,item.item.itemStock,item.item.itemMinimumStock,tipologia, qta ));

                // Stock and minimum both at -1 mark an article without stock tracking; the checks
                // below then skip the article level.
                if (item.item.itemStock == -1 && item.item.itemMinimumStock == -1)
                {
                    fn.logger(3, "Rilevata Giacenza Minima -1, gestione magazzino a quantità disattivo");
                }

                if (tipologia == "scarico") {

                    fn.logger(2, "Avvio gestione magazzino quantità articolo");

                    if (item.item.itemStock > -1 && item.item.itemMinimumStock > -1)
                    {

                        // Example: stock 10 and a sale of 3 give 7.
                        qtaArticolo = item.item.itemStock - qta;

                        if (item.item.itemStock > 0)
                        {
                            if (qtaArticolo >= 0)
                            {
                                // A result at or above zero but below the minimum sells with a
                                // warning. Example: stock 10, sale 3, minimum 8 gives 7, so "2|"
                                // with the localized message filled with 8 and 7. With minimum 5
                                // the answer is "0|Nuova Giacenza 7".
                                if (qtaArticolo < item.item.itemMinimumStock)
                                {
                                    msg = lang.getStringDescription("frmCassa.msg4", appLang).Replace("mVAR1", item.item.itemMinimumStock.ToString()).Replace("mVAR2", qtaArticolo.ToString());
                                    Output = "2|" + msg;

                                }
                                else
                                {
                                    Output = "0|Nuova Giacenza " + qtaArticolo;
                                }
                                usaGestioneQta = true;
                            }

                            // More units asked than in stock: the sale is refused with "1|" and
                            // the article stock is not written.
                            if (qtaArticolo < 0)
                            {
                                msg = lang.getStringDescription("frmCassa.msg3", appLang);
                                fn.logger(2, "Disponibilità Prodotti insufficente - Prodotti Residui: " + item.item.itemStock + " Scarico Richiesto: " + qta);
                                Output = "1|" + msg;
                            }
                        }

                        // With stock at zero or below, the sale is refused whatever the quantity
                        // asked.
                        if (item.item.itemStock <= 0)
                        {
                            fn.logger(2, "Prodotto Esaurito, vendita bloccata");

                            msg = lang.getStringDescription("frmCassa.msg5", appLang).Replace("mVAR1", item.item.itemMinimumStock.ToString()).Replace("mVAR2", qtaArticolo.ToString());
                            Output = "1|" + msg;
                        }
                    }


                    int cArt = 0;
                    int cArtnoAvail = 0;
                    int cArtoutSafe = 0;
                    int cArtNoMore = 0;
                    int cArtBlock = 0;
                    int cArtForAlert = 0;
                    string nomeArtForAlert = string.Empty;
                    int qtaFinleForAlert = 0;
                    // Each ingredient with a quantity per unit above zero is checked against the
                    // units sold, and counters record how many ingredients end in each case; the
                    // counters then pick the result below.
                    foreach (ingredientsWarehouse ing in item.item.ingredients)
                    {

                        if (ing.quantity > 0)
                        {

                            // Example: ingredient stock 5.0, quantity per unit 0.2, sale of 3
                            // gives 5.0 - 0.6 = 4.4.
                            decimal qtaIng = ing.ingredientStock - (ing.quantity * qta);

                            if (ing.ingredientStock > 0)
                            {

                                if (qtaIng >= 0)
                                {

                                    if (qtaIng < ing.ingredientMinimumStock)
                                    {
                                        cArtoutSafe = cArtoutSafe + 1;
                                        // The alert shows the ingredient's leftAmount minus the
                                        // units sold, together with the article description.
                                        qtaFinleForAlert = ing.leftAmount - qta;
                                        nomeArtForAlert = item.item.itemDescription;
                                        usaGestioneQta = true;
                                        
                                    }
                                    else
                                    {
                                        cArt = cArt + 1;
                                        usaGestioneQta = true;
                                    }

                                }

                                // A result of exactly zero is counted here and also by the ">= 0"
                                // branch, so one ingredient can add to two counters.
                                if (qtaIng == 0)
                                {
                                    fn.logger(2, "Prodotto Esaurito durante la vendita");
                                    cArtNoMore = cArtNoMore + 1;
                                    usaGestioneQta = true;
                                }

                                if (qtaIng < 0)
                                {
                                    fn.logger(2, "Disponibilità Prodotti insufficente - Prodotti Residui: " + ing.ingredientMinimumStock + " Scarico Richiesto: " + qta);
                                    cArtnoAvail = cArtnoAvail + 1;
                                    usaGestioneQta = false;
                                }
                            }

                            if (ing.ingredientStock <= 0)
                            {
                                fn.logger(2, "Prodotto Esaurito, vendita bloccata");
                                cArtBlock = cArtBlock + 1;
                                usaGestioneQta = false;
                            }
                        }
                    }
                    // The checks run from mildest to worst, and each overwrites Output, so the
                    // worst case present wins: blocked, then not enough, then ran out, then low
                    // stock, then fine.
                    if (cArt > 0) {
                        Output = "0|Nuova Giacenza distinta base impostata";
                        usaGestioneQta = true;
                        gestioneIngredienti = true;
                    }
                    if (cArtoutSafe > 0) {
                        msg = lang.getStringDescription("frmCassa.msg34", appLang).Replace("mVAR1", nomeArtForAlert.ToString()).Replace("mVAR2", qtaFinleForAlert.ToString());
                        Output = "2|" + msg;
                        usaGestioneQta = true;
                        gestioneIngredienti = true;
                    }
                    if (cArtNoMore > 0) {
                        msg = lang.getStringDescription("frmCassa.msg5", appLang);
                        Output = "3|" + msg;
                        usaGestioneQta = true;
                        gestioneIngredienti = true;
                    }
                    // Any ingredient short of stock, or any already at zero, clears both flags, so
                    // neither the article nor the ingredient stock is written.
                    if (cArtnoAvail > 0) {
                        msg = lang.getStringDescription("frmCassa.msg3", appLang);
                        Output = "1|" + msg;
                        usaGestioneQta = false;
                        gestioneIngredienti = false;
                    }
                    if (cArtBlock>0) {
                        msg = lang.getStringDescription("frmCassa.msg5", appLang);
                        usaGestioneQta = false;
                        gestioneIngredienti = false;
                        Output = "1|" + msg;
                    }

                    
                }

                if (tipologia == "carico") {

                    // A load adds to the article stock only when stock tracking is on. Ingredients
                    // are loaded in any case, because the ingredient update runs for every
                    // "carico".
                    if (item.item.itemStock > -1 && item.item.itemMinimumStock > -1)
                    {
                        qtaArticolo = item.item.itemStock + qta;
                        usaGestioneQta = true;
                        gestioneIngredienti = true;

                        Output = "0|Nuova Giacenza " + qtaArticolo;
                    }else{
                        fn.logger(3, "Nessun Limite Giacenza Impostato per l'articolo");
                        Output = "0|Nessun Limite Giacenza Impostato per l'articolo";
                    }
                
                }

                
                

               

                // The connection is opened only after the outcome has been worked out, so refused
                // sales do not write anything.
                cn.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings[1].ToString();
                cn.Open();

                // The article stock is written only when a branch allowed it and stock tracking is
                // on.
                if (usaGestioneQta && item.item.itemStock > -1 && item.item.itemMinimumStock > -1)
                {

                    fn.logger(3, string.Format("Nuova {0} | Aggiornamento Dati Anagrafica", qtaArticolo));

                    // The new stock is placed in the SQL as text; the article code is a parameter
                    // compared with VAL so a text code matches the numeric CODICE.
                    string strCom = "UPDATE TABARTICOLI SET GIACENZA ='" + qtaArticolo + "' WHERE CODICE=VAL(?)";
                    OleDbCommand cmd = new OleDbCommand(strCom, cn);
                    cmd.Parameters.AddWithValue("?", codice ?? string.Empty);
                    fn.logger(4, cmd.CommandText);
                    int er = cmd.ExecuteNonQuery();
                    fn.logger(4, "Aggiornati " + er.ToString() + " Record");

                }
                

                // For a sale, ingredients are reduced only when the checks allowed it; for a load
                // they are always increased. Example of a load: stock 4.4, quantity 0.2, load of 3
                // gives 5.0.
                if (gestioneIngredienti || tipologia == "carico")
                {
                    foreach (ingredientsWarehouse ing in item.item.ingredients)
                    {
                        decimal qtaDbmp = 0;
                        if (tipologia == "scarico") {
                            qtaDbmp = ing.ingredientStock - (ing.quantity * qta);
                        }
                        if (tipologia == "carico") {
                            qtaDbmp = ing.ingredientStock + (ing.quantity * qta);
                        }

                        string ingCod = ing.name;

                        // A negative result is stored as zero, so ingredient stock never goes
                        // below nothing.
                        if (qtaDbmp < 0) {
                            qtaDbmp = 0;
                        }

                        string ingredcode= ing.code;

                        fn.logger(3, string.Format("Imposto nuova giacenza {0} per {1}", ingCod, qtaDbmp));

                        string ingCom = "update tab_db_materieprime set qta_mag=? where codice=?";

                        OleDbCommand cmdIng = new OleDbCommand(ingCom, cn);
                        // The update is keyed by the ingredient's code; its name is used only in
                        // the log line.
                        AddTextParameters(cmdIng, qtaDbmp.ToString(), ingredcode);

                        fn.logger(4, cmdIng.CommandText);

                        int d = cmdIng.ExecuteNonQuery();
                        
                        fn.logger(4, "Aggiornati " + d.ToString() + " Record");



                    }
                    

                }

                cn.Close();
                fn.logger(2, "-".PadRight(100, '-'));
                return Output;
            }
            catch (Exception ex)  {

                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);

                if (cn.State != ConnectionState.Closed)
                {
                    cn.Close();
                }
                fn.logger(1, "-".PadRight(100, '-'));
                return "1|" + ex.Message;
            }


            
        }

        /// <summary>
        /// Records an operator clocking in or out through clsFunc. punchType must be exactly "IN"
        /// or "OUT"; any other value returns the fresh executionStatus without calling either
        /// method.
        /// </summary>
        [WebMethod]
        public executionStatus setPunch(string operatorCode, string punchType, string codCassa, string language)
        {
            clsFunc fn = new clsFunc();
            executionStatus executionStatus = new executionStatus();

            try
            {

                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());
                fn.logger(2, "Set punch "+ punchType + " for operator code: "+operatorCode+" cod. cassa: "+codCassa);

                if (punchType == "IN") {
                    executionStatus = fn.setPunchIn(operatorCode, codCassa, language);
                }
                if (punchType == "OUT") {
                    executionStatus = fn.setPunchOut(operatorCode, codCassa, language);
                }

                fn.logger(3, "-".PadRight(100, '-'));

                return executionStatus;

            }
            catch (Exception ex)
            {

                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);

                executionStatus.ERROR_CODE = 1;
                // On failure the description carries the stack trace, not the message, while the
                // message goes to the log.
                executionStatus.ERROR_DESCRIPTION = ex.StackTrace;

                return executionStatus;


            }
        }


        /// <summary>
        /// Returns all variant rows of the given account from TAB_CONTI_VARIANTI.
        /// </summary>
        [WebMethod(Description = "", EnableSession = false)]
        public DataSet getVariantiArticoloConto(string nConto, string idMovimento, string descArticolo){

            clsFunc fn = new clsFunc();

            DataSet ds = new DataSet();
            OleDbConnection cn = new OleDbConnection();

            try
            {

                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());

                string strSelectCommand = @"SELECT CODCONTO,IDMOVIMENTO,CODART, CODVAR,PREZZOVAR,TIPO,DATA,CODCAM,CODCASSA,DESCVAR FROM TAB_CONTI_VARIANTI WHERE CODCONTO =?";

                fn.logger(3, "Esportazione dettaglio Varianti Articolo "+descArticolo +" da IdMovimento: "+idMovimento+" Conto Tavolo " + nConto);

                cn.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings[1].ToString();
                OleDbDataAdapter da = new OleDbDataAdapter(strSelectCommand, cn);
                da.SelectCommand.Parameters.AddWithValue("?", nConto ?? string.Empty);
                da.MissingSchemaAction = MissingSchemaAction.AddWithKey;
                da.Fill(ds, "TAB_CONTI_VARIANTI");

                fn.logger(4, ds.GetXml());
                fn.logger(3, "-".PadRight(100, '-'));
                return ds;

            }
            catch (Exception ex)
            {
                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);
                fn.logger(1, "-".PadRight(100, '-'));
                return ds;

            }

        }

        /// <summary>
        /// Returns all variant rows of an account; the table number only appears in the log.
        /// </summary>
        [WebMethod(Description = "", EnableSession = false)]
        public DataSet getVariantiConto(string nConto, string nTavolo)
        {

            clsFunc fn = new clsFunc();

            DataSet ds = new DataSet();
            OleDbConnection cn = new OleDbConnection();

            try
            {
               
                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());

                string strSelectCommand = @"SELECT CODCONTO,IDMOVIMENTO,CODART, CODVAR,PREZZOVAR,TIPO,DATA,CODCAM,CODCASSA,DESCVAR FROM TAB_CONTI_VARIANTI WHERE CODCONTO =?";

                fn.logger(3, "Esportazione dettaglio Varianti Conto " + nConto + " Tavolo " + nTavolo);

                cn.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings[1].ToString();
                OleDbDataAdapter da = new OleDbDataAdapter(strSelectCommand, cn);
                da.SelectCommand.Parameters.AddWithValue("?", nConto ?? string.Empty);
                da.MissingSchemaAction = MissingSchemaAction.AddWithKey;
                da.Fill(ds, "TAB_CONTI_VARIANTI");

                fn.logger(4, ds.GetXml());
                fn.logger(3, "-".PadRight(100, '-'));
                return ds;

            }
            catch (Exception ex)
            {
                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);
                fn.logger(1, "-".PadRight(100, '-'));
                return ds;

            }
        }

        /// <summary>
        /// Replaces all variant rows of an account with the rows sent: the account's rows are
        /// deleted, then each row is inserted with its ten columns in order. Returns "0|Righe
        /// Inserite N".
        /// </summary>
        [WebMethod(Description = "", EnableSession = false)]
        public string inserisciInTabContiVarianti(string nConto, string nTavolo, DataSet dts){

            clsFunc fn = new clsFunc();

            OleDbConnection cn = new OleDbConnection();


            try
            {
                cn.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings[1].ToString();
                cn.Open();
                int c = 0;
                int d = 0;

                fn.logger(2, "Aggiornamento Dettaglio Conto Varianti per conto:"+nConto+" Tavolo " + nTavolo + " in TAB_CONTI_VARIANTI");

                fn.logger(3, "Cancello Conto Varianti  Conto: " + nConto);
                OleDbCommand cmd = new OleDbCommand("DELETE * FROM TAB_CONTI_VARIANTI WHERE CODCONTO = ?", cn);
                cmd.Parameters.AddWithValue("?", nConto ?? string.Empty);
                fn.logger(4, cmd.CommandText);
                d = cmd.ExecuteNonQuery();
                fn.logger(3, "Inserimento Varianti Conto in TAB_CONTI_VARIANTI per Conto: " + nConto + " al Tavolo: " + nTavolo);



                foreach (DataRow dr in dts.Tables[0].Rows)
                {
                    OleDbCommand cmd1 = new OleDbCommand("INSERT INTO TAB_CONTI_VARIANTI " +
                            "(CODCONTO,IDMOVIMENTO,CODART,CODVAR,PREZZOVAR,TIPO,DATA,CODCAM,CODCASSA,DESCVAR) " +
                            "VALUES(?,?,?,?,?,?,?,?,?,?)", cn);
                    AddTextParameters(cmd1, dr[0].ToString(), dr[1].ToString(), dr[2].ToString(), dr[3].ToString(), dr[4].ToString(), dr[5].ToString());
                    // Column 6 is the DATA value and is bound as the original object, keeping its
                    // date type, while the other nine columns are bound as text.
                    cmd1.Parameters.AddWithValue("?", dr[6]);
                    AddTextParameters(cmd1, dr[7].ToString(), dr[8].ToString(), dr[9].ToString());

                    fn.logger(4, cmd1.CommandText);
                    cmd1.ExecuteNonQuery();
                    c = c + 1;
                }
                cn.Close();

                fn.logger(3, "Cancellate " + d + " righe");
                fn.logger(3, "Inserite " + c + " righe");
                fn.logger(2, "-".PadRight(100, '-'));
                return "0|Righe Inserite " + c;


            }
            catch (Exception ex){
                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);

                if (cn.State != ConnectionState.Closed) {
                    cn.Close();
                }
                fn.logger(1, "-".PadRight(100, '-'));
                return "1|" + ex.Message;
            }

        }

        /// <summary>
        /// Moves a whole bill from one table to another. It moves the open lines, merges totals if
        /// the target already has a bill, copies state, lock fields and optionally description and
        /// reservation to the target, resets the old table, and can print a move notice. Returns
        /// "0|Tavoli Spostati: N" plus a printing note, or "1|" and the reason.
        /// </summary>
        [WebMethod]
        public string spostaTavolo(string numTavoloVecchio, string numTavoloNuov, string nomeOperatore, string codCassa, string printMoveDetail, string moveDescDetails){

            int c = 0;
            string output=string.Empty;
            clsFunc fn = new clsFunc();
            int upd=0;
            string msg = string.Empty;
            OleDbConnection cn = new OleDbConnection();

            
            try
            {
                

                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());

                string nContoOld = string.Empty;
                string nContoNew = string.Empty;
                string statoOld = string.Empty;
                string statoNew = string.Empty;
                string totaleNew = string.Empty;
                string totaleOld = string.Empty;
                string totaleFinale = string.Empty;

                fn.logger(2, "Spostamento Tavolo " + numTavoloVecchio  + " In Tavolo " + numTavoloNuov);
                // A table cannot be moved onto itself; this is checked before any connection is
                // opened.
                if (numTavoloVecchio.Trim() == numTavoloNuov.Trim()) {
                    return "1|Impossibile spostare tavolo su se stesso!";
                }

                cn.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings[1].ToString();
                cn.Open();

                fn.logger(3, "Spostamento Articoli Tabella Conti da Tavolo " + numTavoloVecchio + " In Tavolo " + numTavoloNuov);

                // A value of "2" defers to the first field of the spostamentoTbl setting in the
                // Cassa.exe config; "1" copies the description and the reservation, any other
                // value copies neither.
                if (moveDescDetails == "2") {
                    fn.logger(3, "Richiesto controllo parametro su server di spostamento dettagli prenotazione con parametro in imput moveDescDetails = " + moveDescDetails);
                    moveDescDetails = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationManager.AppSettings["pathGarlalinCashLight"].ToString() + "\\Cassa.exe").AppSettings.Settings["spostamentoTbl"].Value.ToString().Split('|')[0].ToString();
                    


                }
                fn.logger(3, "Configurazione di spostamento impostato a: " + moveDescDetails);

                fn.logger(3, "Estrazioni informazioni tavolo di destinazione " + numTavoloNuov);
                // TABTAVOLI is joined with itself, so one row carries both tables: a is the target
                // and b the source. If either table is missing no row returns, totaleNew stays
                // empty and the decimal.Parse below throws into the catch.
                OleDbCommand cmd = new OleDbCommand("SELECT a.numero,a.valore,a.codiceConto,b.numero,b.valore,b.codiceConto FROM TABTAVOLI a, TABTAVOLI b WHERE a.NUMERO=? AND b.NUMERO = ?", cn);
                cmd.Parameters.AddWithValue("?", numTavoloNuov);
                cmd.Parameters.AddWithValue("?", numTavoloVecchio);
                fn.logger(4, cmd.CommandText);
                OleDbDataReader r = cmd.ExecuteReader();

                while (r.Read())
                {
                    totaleNew = r[1].ToString();
                    nContoNew = r[2].ToString();
                    totaleOld = r[4].ToString();
                    nContoOld = r[5].ToString();
                }
                r.Close();

                string appNewAccount = string.Empty;
                // When the target already has a bill, the moved lines also take on its account
                // code, so both sets of lines end up on one bill.
                if (nContoNew.Trim() != string.Empty) {

                    fn.logger(3, "Tavolo di destinazione occupato con codice conto: " + nContoNew + " associo codice a vecchio tavolo in tabcontitemp");
                    appNewAccount = ",CODCONTO=?";
                }

                fn.logger(3, "Spostamento articoli in tabella temporanea da tavolo " + numTavoloVecchio + " a tavolo: " + numTavoloNuov);
                // Example: with a target account the SQL reads "SET NTAVOLO=?,CODCONTO=? WHERE
                // NTAVOLO=? AND CODCONTO =?", and the values are added in exactly that order.
                OleDbCommand cmd1 = new OleDbCommand("UPDATE TABCONTITEMP SET NTAVOLO=?"+ appNewAccount + " WHERE NTAVOLO=? AND CODCONTO =?", cn);
                cmd1.Parameters.AddWithValue("?", numTavoloNuov);
                if (appNewAccount != string.Empty) {
                    cmd1.Parameters.AddWithValue("?", nContoNew);
                }
                cmd1.Parameters.AddWithValue("?", numTavoloVecchio);
                cmd1.Parameters.AddWithValue("?", nContoOld);
                fn.logger(4, cmd1.CommandText);
                c = cmd1.ExecuteNonQuery();
                fn.logger(3,"Articoli Spostati " + c.ToString());

                fn.logger(3, "Estrazione Dati per aggiornamento Stato Tavolo Nuovo " + numTavoloNuov);
                string updDescriz = string.Empty;
                string updDescriz1 = string.Empty;
                string descrizioneOld = string.Empty;
                string reservOldTable = string.Empty;

                // Reads the source table's record; the left join returns TABLE_NUM when the source
                // table has a reservation, which drives the reservation move below.
                OleDbCommand cmd2 = new OleDbCommand("SELECT  a.VALORE,a.STATO,a.CODICECONTO,a.DESCRIZIONE,a.UTILIZZATO,a.TESTOPRECONTO,a.OPN_EDIT,a.OPC_EDIT,a.TIMESTAMP_EDIT,a.TYPE_EDIT,b.TABLE_NUM\r\nFROM TABTAVOLI  a\r\n left outer  join TAB_RESERVATIONS b on  a.NUMERO = b.TABLE_NUM WHERE NUMERO=?", cn);
                cmd2.Parameters.AddWithValue("?", numTavoloVecchio);
                fn.logger(4, cmd2.CommandText);
                OleDbDataReader r1 = cmd2.ExecuteReader();
                while (r1.Read())
                {
                    // In "1" mode the source description is carried to the target and cleared on
                    // the source in the reset below.
                    if (moveDescDetails == "1"){
                        updDescriz = ",DESCRIZIONE = ?";
                        descrizioneOld = r1[3].ToString();
                        updDescriz1 = ",DESCRIZIONE = ''";

                        reservOldTable = r1[10].ToString();
                        
                    }

                    statoNew = r1[2].ToString();
                    totaleFinale = r1[0].ToString();

                    // verifico se il totale di arrivo è maggiore di zero. In questo caso la somn a dei due totali darà il nuovo totale
                    if (decimal.Parse(totaleNew.Trim()) > 0)
                    {
                        fn.logger(3, "Importo tavolo di destinazione superiore a zero, sommo i totali dei due tavoli: "+totaleFinale+" e "+totaleNew);
                        totaleFinale = (decimal.Parse(totaleFinale) + decimal.Parse(totaleNew)).ToString("N02");
                    }

                    // The target's own account code, if any, wins over the source's, matching the
                    // code given to the moved lines.
                    if (nContoNew.Trim() != string.Empty)
                    {
                        fn.logger(3, "Tavolo di destinazione occupato con codice conto: " + nContoNew + " associo codice a vecchio tavolo");
                        statoNew = nContoNew;
                    }

                    fn.logger(3, "Aggiorno Stato Tavolo Nuovo " + numTavoloNuov);
                    OleDbCommand cmd3 = new OleDbCommand("UPDATE TABTAVOLI SET VALORE=?," +
                                                        "STATO=?,CODICECONTO=?"+ updDescriz + ",TESTOPRECONTO=''" +
                                                        ", OPN_EDIT=?,OPC_EDIT=?,TIMESTAMP_EDIT=?" +
                                                        ",TYPE_EDIT=? WHERE NUMERO=?", cn);
                    // Parameters follow the SQL: total, the source's state, account code, the
                    // optional description, the four edit fields taken from the source, then the
                    // target number. Leaving out the description placeholder also leaves out its
                    // value, so the order still lines up.
                    AddTextParameters(cmd3, totaleFinale, r1[1].ToString(), statoNew);
                    if (updDescriz != string.Empty) {
                        AddTextParameters(cmd3, descrizioneOld);
                    }
                    AddTextParameters(cmd3, r1[6].ToString(), r1[7].ToString(), r1[8].ToString(), r1[9].ToString());
                    cmd3.Parameters.AddWithValue("?", numTavoloNuov);
                    fn.logger(4, cmd3.CommandText);
                    upd =cmd3.ExecuteNonQuery();
                    fn.logger(3, "Record Aggiornati " + upd);

                    // The reservation follows the bill: every reservation row of the source table
                    // is pointed at the target.
                    if (reservOldTable.Trim() != string.Empty) {

                        fn.logger(3, "Aggiorno Tabella Prenotazioni " + numTavoloNuov);
                        OleDbCommand cmd4 = new OleDbCommand("UPDATE TAB_RESERVATIONS SET TABLE_NUM=? " +
                                                            "WHERE TABLE_NUM=?", cn);
                        cmd4.Parameters.AddWithValue("?", numTavoloNuov);
                        cmd4.Parameters.AddWithValue("?", numTavoloVecchio);
                        fn.logger(4, cmd4.CommandText);
                        upd = cmd4.ExecuteNonQuery();
                        fn.logger(3, "Record Aggiornati " + upd);
                    }

                    
                }
                r1.Close();

                fn.logger(3, "Aggiorno Stato Tavolo Vecchio " + numTavoloVecchio);
                // The source table is freed: lock and edit fields cleared, total '0,00', state
                // LIBERATO and no account.
                OleDbCommand cmd5 = new OleDbCommand("UPDATE TABTAVOLI SET UTILIZZATO='0', OPN_EDIT='',OPC_EDIT='',TIMESTAMP_EDIT='',TYPE_EDIT=''" +
                                                        ",TESTOPRECONTO='', VALORE='0,00',STATO='LIBERATO',CODICECONTO=''" + updDescriz1 + " WHERE NUMERO=?", cn);
                cmd5.Parameters.AddWithValue("?", numTavoloVecchio);
                fn.logger(4, cmd5.CommandText);
                cmd5.ExecuteNonQuery();

                cn.Close();

                // upd holds the count of the last update run, the reservation move when there was
                // one, otherwise the target update.
                output = "0|Tavoli Spostati: "+upd;

                
                // "1" asks clsFunc for a printed notice of the move; its result only changes the
                // text added to the reply, never the success code.
                if (printMoveDetail.Trim() == "1") {
                    string printMoveOutput = fn.stampaSpostamentoTavolo(numTavoloVecchio, numTavoloNuov, totaleFinale, statoNew, nomeOperatore, codCassa);
                    fn.logger(3, printMoveOutput);
                    if (printMoveOutput.Split('|')[0].ToString() == "1"){
                        msg = ", Errore Stampa Descrizione spostamento: " + printMoveOutput.Split('|')[1].ToString();
                        fn.logger(1, printMoveOutput.Split('|')[1].ToString());
                    }
                    else {
                        msg = ", Stampa Descrizione spostamento creata correttamente";
                    }
                }
                else {
                    msg = ", Stampa Descrizione spostamento non richiesta";
                    fn.logger(3, "Stampa Descrizione spostamento non richiesta");
                }
                output = output + msg;
                
                fn.logger(2, "-".PadRight(100, '-'));
                return output;

            }
            catch (Exception ex){
                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);
                if (cn.State != ConnectionState.Closed) {
                    cn.Close();
                }
                fn.logger(1, "-".PadRight(100, '-'));
                return "1|" + ex.Message;
            }

        }

        /// <summary>
        /// Returns the customer list built by clsFunc. Cached 60 seconds. On error the list holds a
        /// single entry whose status carries -1 and the message.
        /// </summary>
        [WebMethod(CacheDuration =60)]
        public List<customerDetails> GetCustomersDetails() {
            clsFunc fn = new clsFunc();
            DataSet ds = new DataSet();
            OleDbConnection cn = new OleDbConnection();

            try
            {
                fn.logger(3, "Invoking GetCustomersList from: " + Context.Request.UserHostAddress.ToString());
                clsControlli ctrlSw = new clsControlli();

                List<customerDetails> customerList= fn.getCustomersDetails();  
                
                fn.logger(2, "-".PadRight(100, '-'));
                return customerList;

            }
            catch (Exception ex) {

                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);

                fn.logger(1, "-".PadRight(100, '-'));

                List<customerDetails> outputList = new List<customerDetails>();
                customerDetails outputErr = new customerDetails();
                outputErr.status.ERROR_CODE = -1;
                outputErr.status.ERROR_DESCRIPTION = ex.Message;
                outputList.Add(outputErr);

                return outputList;
            }

            
        }

        /// <summary>True when the path (a file or a folder) lies inside the folder of the Cassa program.</summary>
        private static bool percorsoInCartellaCassa(string percorso) {
            // A separator is added to both sides so that a folder named like the prefix does not
            // pass. Example: with the Cassa folder C:\Cassa, "C:\Cassa2\x.png" becomes
            // "C:\Cassa2\x.png\", which does not start with "C:\Cassa\". GetFullPath resolves ".."
            // first, and the comparison ignores case.
            string cartella = Path.GetFullPath(System.Configuration.ConfigurationManager.AppSettings["pathGarlalinCashLight"].ToString()).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return (Path.GetFullPath(percorso.Replace('\\', Path.DirectorySeparatorChar)) + Path.DirectorySeparatorChar).StartsWith(cartella, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns every file of the given folder as a Base64 string, for the guest display
        /// background. The folder must lie inside the Cassa folder, otherwise an empty array is
        /// returned. Cached 600 seconds per path, so new images appear only after that.
        /// </summary>
        [WebMethod(CacheDuration =600)]
        public string[] getImageBackgroundGuestDisplay(string imagePath){

            clsFunc fn = new clsFunc();
            try
            {

                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());
                fn.logger(2, "Get Image Background List Display Guest");
                fn.logger(3, "Path Files Images: " + imagePath);
                if (!percorsoInCartellaCassa(imagePath)) {
                    throw new Exception("Cartella immagini fuori dalla cartella della Cassa: " + imagePath);
                }

                // Only files directly in the folder are read, not those in subfolders; their order
                // is the order the file system returns.
                string[] filesImages = Directory.GetFiles(imagePath);

                fn.logger(3, "Files Found: " + filesImages.Length.ToString());
                string[] images64base = new string[filesImages.Length];
                
                for (int d = 0; d < filesImages.Length; d++)
                {
                    fn.logger(4, "Convert: " + filesImages[d]);

                    string val64 = Convert.ToBase64String(File.ReadAllBytes(filesImages[d]));

                    images64base[d] = val64;

                }

                fn.logger(3, "Convertion completed succesfully");
                return images64base;

            }
            catch (Exception ex) {
                string[] images64base = new string[0];
                
                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);
                fn.logger(1, "-".PadRight(100, '-'));

                return images64base;
            }

        }
        
        /// <summary>
        /// Returns the bytes of one image file for syncing to a tablet, or an empty array when the
        /// file is missing, outside the Cassa folder, or unreadable.
        /// </summary>
        [WebMethod]
        public byte[] sincImageArt(string Fname){

            clsFunc fn = new clsFunc();

            FileStream fs=null;

            byte[] fileContent = new byte[0];

            try {

                string msg = string.Empty;


                fn.logger(3, "Metodo Sincronizza Immagino Server - Tablet  " + Fname + " invocato da " + Context.Request.UserHostAddress + " Host Name: " + Context.Request.UserHostName);

                // A name that does not start with "C:\" is treated as relative to the Cassa
                // folder. Example: "img\a.png" becomes the Cassa folder, a separator and
                // "img\a.png".
                if (!Fname.ToUpper().StartsWith("C:\\"))
                {
                    Fname = System.Configuration.ConfigurationManager.AppSettings["pathGarlalinCashLight"].ToString() + Path.DirectorySeparatorChar + Fname;
                    fn.logger(3, "Path Completo File convertito in: " + Fname);
                }
                if (!percorsoInCartellaCassa(Fname)) {
                    fn.logger(1, "File richiesto fuori dalla cartella della Cassa: " + Fname);
                    return fileContent;
                }

                fn.logger(4, "Verifico Esistenza file: " + Fname);
                if (File.Exists(Fname))
                {
                    
                    fn.logger(3, "File Disponibile Procedo con Lettura Byte");

                    fs = File.Open(Fname, FileMode.Open, FileAccess.Read);

                    // The buffer is sized to the file length and filled with a single Read call;
                    // the file is read whole because images are handed to the client in one piece.
                    fileContent = new byte[fs.Length];

                    fs.Read(fileContent, 0, Convert.ToInt32(fs.Length));

                    fs.Close();

                    fn.logger(4, "Byte Totali in output: " + fileContent.Length);

                }
                if (!File.Exists(Fname))
                {
                    fn.logger(1, "File richiesto per sincronizzazione immagini Server - Tablet Inesistente: " + Fname);
                }

                fn.logger(3, "-".PadRight(100, '-'));
                return fileContent;

                


            }
            catch (Exception ex) {

                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);
                fn.logger(1, "-".PadRight(100, '-'));
                return fileContent;
            }
            
        }
        
        /// <summary>
        /// Writes an audit trail of a line deleted from a bill into TAB_ARCH_DEL: one row of TIPO
        /// '1' for the article and, when it had variants, one row of TIPO '2' for each variant
        /// found for that movement and account. Returns "0|Articoli Inseriti 1 - Varianti Inserite
        /// N".
        /// </summary>
        [WebMethod(Description = "", EnableSession = false)]
        public string inserisciTabArchDelete(string nomeOperatore, string codiceOperatore, string codiceArticolo, string descrizioneArticolo, string prezzoUnitario, string prezzoTotale, string qta, string idMovimentoVarianti, string qtaVarianti, string codiceConto, string nTavolo, string dataOrdine, string nomeOpCanc, string codOpCanc, string nvarArt, string tempo_portata, string codiceCassa){

            clsFunc fn = new clsFunc();
            OleDbConnection cn = new OleDbConnection();

            
            try
            {
                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());

                int d = 0;
                int t = 0;
                // This time stamp, down to milliseconds, fills IDMOVDEL of the article row;
                // variant rows get their own stamps.
                string timestampNow = DateTime.Now.ToString("ddMMyyyyHHmmssfff");

                descrizioneArticolo = descrizioneArticolo.Split('\n')[0].ToString();

                fn.logger(3, "Inserimento tracciatura cancellazione per " +descrizioneArticolo+ " dal Conto " + codiceConto );

                cn.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings[1].ToString();
                cn.Open();

                // The deletion time is written as an Access date literal between # signs, month
                // first. The 18 placeholders then take, in order: account, article, description,
                // unit and total price, quantity, variant movement, variant count, table, order
                // date, ordering operator code and name, deleting operator code and name,
                // IDMOVDEL, cash code, NVARART and T_ID.
                OleDbCommand cmd = new OleDbCommand("INSERT INTO TAB_ARCH_DEL " +
                                    "(TIPO,CODCONTO,CODARTICOLO,DESCARTICOLO,PREZZOUNITARIO,PREZZOTOTALE,QTA,IDMOVIMENTOVAR,QTAVAR,NTAVOLO,DATAORDINE,DATACANCELLAZIONE,CODOPERATOREORD,NOMEOPERATOREORD,CODOPERATORECANC,NOMEOPERATORECANC,IDMOVDEL,CODICE_CASSA,PRINTSTATE,NVARART,T_ID)" +
                                    " VALUES(" +
                                    "'1',?,?,?,?,?,?,?,?,?,?,"+
                                    "#" + DateTime.Now.ToString("MM/dd/yyyy HH.mm.ss") + "#,?,?,?,?,?,?,'0',?,?" +
                                    ")", cn);
                AddTextParameters(cmd, codiceConto, codiceArticolo, descrizioneArticolo, prezzoUnitario, prezzoTotale, qta, idMovimentoVarianti, qtaVarianti, nTavolo, dataOrdine,
                                  codiceOperatore, nomeOperatore, codOpCanc, nomeOpCanc, timestampNow, codiceCassa, nvarArt, tempo_portata);
                fn.logger(4, cmd.CommandText);
                cmd.ExecuteNonQuery();
                t = t + 1;

                string strCom = string.Empty;
                // The variant count must be an integer; variants are archived only when it is
                // above zero.
                if (int.Parse(qtaVarianti) > 0)
                {
                    fn.logger(3, "Tracciatura di " + qtaVarianti + " varianti associate ad articolo "+descrizioneArticolo);
                    OleDbCommand cmdv = new OleDbCommand("select CODVAR,DESCVAR,PREZZOVAR,DATA,CODCAM from tab_conti_varianti where idMovimento = ? and codConto = ?", cn);
                    cmdv.Parameters.AddWithValue("?", idMovimentoVarianti ?? string.Empty);
                    cmdv.Parameters.AddWithValue("?", codiceConto ?? string.Empty);
                    OleDbDataReader rv = cmdv.ExecuteReader();
                    while (rv.Read())
                    {
                        // Variant rows use quantity '1' and variant count '1', the variant price
                        // as both unit and total price, CODCAM in place of the ordering operator
                        // code and an empty ordering operator name.
                        OleDbCommand cmd1 = new OleDbCommand("INSERT INTO TAB_ARCH_DEL " +
                                    "(TIPO,CODCONTO,CODARTICOLO,DESCARTICOLO,PREZZOUNITARIO,PREZZOTOTALE,QTA,IDMOVIMENTOVAR,QTAVAR,NTAVOLO,DATAORDINE,DATACANCELLAZIONE,CODOPERATOREORD,NOMEOPERATOREORD,CODOPERATORECANC,NOMEOPERATORECANC,IDMOVDEL,CODICE_CASSA,PRINTSTATE,NVARART,T_ID)" +
                                    " VALUES(" +
                                    "'2',?,?,?,?,?,'1',?,'1',?,?," +
                                    "#" + DateTime.Now.ToString("MM/dd/yyyy HH.mm.ss") + "#,?,'',?,?,?,?,'0',?,?" +
                                    ")", cn);
                        AddTextParameters(cmd1, codiceConto, rv[0].ToString(), rv[1].ToString(), rv[2].ToString(), rv[2].ToString(), idMovimentoVarianti, nTavolo, rv[3].ToString(),
                                          rv[4].ToString(), codOpCanc, nomeOpCanc, DateTime.Now.ToString("ddMMyyyyHHmmssfff"), codiceCassa, nvarArt, tempo_portata);
                        fn.logger(4, cmd1.CommandText);
                        cmd1.ExecuteNonQuery();
                        d = d + 1;
                    }
                    rv.Close();
                }
                cn.Close();
                cn.Dispose();

                fn.logger(3, "Articoli Inseriti: " + t + " righe");
                fn.logger(3, "Varianti Inserite: " + d + " righe");
                fn.logger(3, "-".PadRight(100, '-'));
                return "0|Articoli Inseriti " + t + " - Varianti Inserite: " + d;


            }
            catch (Exception ex){

                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);

                if (cn.State != ConnectionState.Closed) {
                    cn.Close();
                }
                fn.logger(1, "-".PadRight(100, '-'));
                return "1|"+ex.Message;
            }
        }

        /// <summary>
        /// Prints a pre-bill for a table's open account and marks the table PRECONTO. With
        /// UsaStampanteExtra "1" it writes a printer file of escape sequences into an output
        /// folder. With "0" it writes a fiscal register file in the format named by tipoReg and
        /// copies it to the register folder. Returns "0|Preconto Creato", "0|No Rows To Print" or
        /// "1|" and the error.
        /// </summary>
        [WebMethod]
        public string stampaPreconto(string nomeOperatore, string nTavolo, string nConto){
            
            string output = string.Empty;
            clsFunc fn = new clsFunc();

            // The Cassa.exe config is opened before the try, so a missing pathGarlalinCashLight
            // setting or config file reaches the client as a fault.
            System.Configuration.Configuration cnf = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationManager.AppSettings["pathGarlalinCashLight"].ToString() + "\\Cassa.exe");
            int nCopFinale = 0;
            decimal copUnitario;
            copUnitario = 0;
            decimal copTotale;
            copTotale = 0;
            
            fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());

            fn.logger(2, "Inizio Stampa Preconto Tavolo " + nTavolo);
            OleDbConnection cn = new OleDbConnection();
            
            try
            {

                string ctrlStampaPreconto =string.Empty;
                
                // The first field of stpPreconti set to "1" leaves zero-price lines out of both
                // the count and the printed list.
                if (cnf.AppSettings.Settings["stpPreconti"].Value.ToString().Split('|')[0].ToString().Trim() == "1")
                {
                    ctrlStampaPreconto = " AND a.prezzo > 0 ";
                    fn.logger(3, "Escludo articoli con importo zero per parametro attivo: stpPreconti");
                }
                

                int gc = 0;
                string strconn = string.Empty;
                string totPrec = "0,00";
                string mapPrinter = string.Empty;


                // Counts and totals the account's lines grouped by the printer mapped to the
                // table's room. Only mappings with MAP_TYPE and MAP_FILTER '0', or no mapping, are
                // kept; with several groups the last one read provides the count, total and
                // printer.
                string strCom = "SELECT COUNT(1),SUM(a.PREZZOTOTALE), c.COD_PRN_DEST \r\n" +
                                "FROM ((tabContiTemp a \r\n" +
                                "INNER JOIN tabTavoli b on a.ntavolo = b.numero)\r\n" +
                                "LEFT JOIN TAB_MAP_PRN c on b.categoria = c.COD_FILTER)\r\n" +
                                "WHERE a.codConto = ? AND a.NTAVOLO = ? " + ctrlStampaPreconto +
                                " AND ( c.MAP_TYPE = '0' OR c.MAP_TYPE is null ) AND ( c.MAP_FILTER = '0' OR c.MAP_FILTER is null ) group by c.COD_PRN_DEST ";

                cn.ConnectionString= System.Configuration.ConfigurationManager.ConnectionStrings[1].ToString();
                cn.Open();
                OleDbCommand cmd = new OleDbCommand(strCom, cn);
                cmd.Parameters.AddWithValue("?", nConto ?? string.Empty);
                cmd.Parameters.AddWithValue("?", nTavolo ?? string.Empty);
                fn.logger(4, cmd.CommandText);
                OleDbDataReader r = cmd.ExecuteReader();

                while (r.Read()) {
                    
                    gc = int.Parse(r[0].ToString());
                    totPrec = r[1].ToString();
                    mapPrinter = r[2].ToString();
                }
                r.Close();
                cn.Close();

                // No line to print ends the call here: nothing is written and the table state is
                // not changed.
                if (gc == 0) {
                    return "0|No Rows To Print";
                }



                // With nCopertiInPrec "1" the COPERTO article of the bill is summed to print the
                // covers and the total per person.
                if (cnf.AppSettings.Settings["nCopertiInPrec"].Value.ToString() == "1") {

                    cn.Open();
                    
                    fn.logger(3, "Calcolo Numero Coperti nel Tavolo");
                    string strComCop = "select SUM(QTA),PREZZO,SUM(PREZZOTOTALE) from tabContiTemp where codArt = (select valore1 from tabextra where tipo ='COPERTO' and VALORE='1') AND codConto = ? AND NTAVOLO = ? GROUP BY PREZZO";
                    OleDbCommand cmdCop = new OleDbCommand(strComCop, cn);
                    cmdCop.Parameters.AddWithValue("?", nConto ?? string.Empty);
                    cmdCop.Parameters.AddWithValue("?", nTavolo ?? string.Empty);
                    OleDbDataReader rcop = cmdCop.ExecuteReader();
                    fn.logger(4, cmdCop.CommandText);
                    while (rcop.Read())
                    {
                        if (rcop[0].ToString().Trim() != "")
                        {
                            // Example: three cover lines at 2,00 give nCopFinale 3, copUnitario
                            // 2,00 and copTotale 6,00.
                            nCopFinale = int.Parse(rcop[0].ToString());
                        }
                        if (rcop[1].ToString().Trim() != "")
                        {
                            copUnitario = decimal.Parse(rcop[1].ToString());
                        }
                        if (rcop[1].ToString().Trim() != "")
                        {
                            copTotale = decimal.Parse(rcop[2].ToString());
                        }
                    }
                    rcop.Close();
                    cn.Close();

                }

                if (cnf.AppSettings.Settings["UsaStampanteExtra"].Value.ToString() == "1")
                {
                    string strVar = "";

                    //stampa preconto su stampante alternativa
                    strconn = System.Configuration.ConfigurationManager.ConnectionStrings[1].ToString();
                    cn.ConnectionString = strconn;
                    cn.Open();
                    // The printerPreconto setting is the default printer code; a room mapping
                    // found above replaces it.
                    string strPath = System.Configuration.ConfigurationManager.AppSettings["printerPreconto"].ToString();

                    string outFilePath = cnf.AppSettings.Settings["pathExtra"].Value.ToString();

                    if (mapPrinter.Trim() != string.Empty)
                    {
                        fn.logger(3, "Mapping rilevato per la stampa del preconto con dirottamento sulla stampante "+ mapPrinter + " per la sala utilizzata");
                        strPath = mapPrinter;
                    }

                    // Printer code "1" writes to pathExtra; any other code writes to
                    // pathExtraComande.
                    if (strPath != "1") {
                        outFilePath = cnf.AppSettings.Settings["pathExtraComande"].Value.ToString();
                    }

                    // The file name ends in ".P0" plus the printer code, for example
                    // TABLET_PRECONTO_12.P02 for table 12 on printer 2, so the file tells which
                    // printer it is for.
                    StreamWriter sw = new StreamWriter(outFilePath + @"\TABLET_PRECONTO_" + nTavolo + @".P0" + strPath);

                    // Lines of the same description, price, VAT and movement are merged, the cover
                    // article is left out because covers print as their own line, and lines keep
                    // roughly their order of entry by sorting on the sum of their IDs.
                    strCom = "SELECT SUM(a.qta),a.descrizione,a.prezzo,a.iva,a.idmovimento,sum(a.ID) " +
                        "FROM tabContiTemp a " +
                        "WHERE a.codConto = ? AND a.NTAVOLO = ? " +
                        "AND a.CODART <> (select valore1 from tabextra where tipo ='COPERTO' and VALORE='1') " + ctrlStampaPreconto +
                        " group by a.descrizione,a.prezzo,a.iva,a.idmovimento order by val(sum(a.ID))";

                    OleDbCommand cmdRc = new OleDbCommand(strCom, cn);
                    cmdRc.Parameters.AddWithValue("?", nConto ?? string.Empty);
                    cmdRc.Parameters.AddWithValue("?", nTavolo ?? string.Empty);
                    fn.logger(4, cmdRc.CommandText);
                    OleDbDataReader rRc = cmdRc.ExecuteReader();

                    while (rRc.Read())
                    {
                        fn.logger(4, "Quantità: " + rRc[0].ToString() + " Descrizione: " + rRc[1].ToString() + " Prezzo: " + rRc[1].ToString());

                        string strrVar = "";
                        int qa = int.Parse(rRc[0].ToString());
                        string desc1 = rRc[1].ToString();
                        // The printed amount is the unit price times the merged quantity, for
                        // example 3 at 2,50 prints 7,50.
                        decimal prezzo = decimal.Parse(rRc[2].ToString()) * qa;
                        string iv = rRc[3].ToString();
                        string idmov = rRc[4].ToString();




                        string figli = rRc[0].ToString() + " " + rRc[1].ToString();
                        string prezzoArt = prezzo.ToString("N02");

                        // Lines are padded to 40 characters so the amount is right-aligned.
                        // Example: "2 Pizza" (7) and "12,00" (5) give 12 characters, so 28 spaces
                        // go between them; a line of 40 characters or more gets no padding.
                        int contafiglioprima = figli.Length + prezzoArt.Length;

                        int v = 0;
                        if (contafiglioprima < 40)
                        {
                            v = 40 - contafiglioprima;
                        }

                        strVar = strVar + '\u001b' + "!" + '\0' + figli + "".PadRight(v) + prezzoArt + "\n";

                        // Variants are printed under each line when viewVarInPreConti is "1" and
                        // the line has a movement id.
                        if (cnf.AppSettings.Settings["viewVarInPreConti"].Value.ToString() == "1" && idmov !="0")
                        {
                            OleDbCommand vcmd = new OleDbCommand("SELECT DESCVAR,PREZZOVAR FROM TAB_CONTI_VARIANTI WHERE IDMOVIMENTO=? AND CODCONTO=?", cn);
                            vcmd.Parameters.AddWithValue("?", rRc[4].ToString());
                            vcmd.Parameters.AddWithValue("?", nConto ?? string.Empty);
                            OleDbDataReader vrid = vcmd.ExecuteReader();

                            while (vrid.Read())
                            {
                                fn.logger(4, "Variante: " + vrid[0].ToString() + " Prezzo: " + vrid[1].ToString());

                                string figliC = "   " + vrid[0].ToString();
                                string prezzoArtC = "(" + decimal.Parse(vrid[1].ToString()).ToString("N02") + ")";



                                int contafiglioprimaC = figliC.Length + prezzoArtC.Length;

                                // Variant lines are indented by three spaces, with the price in
                                // brackets aligned on 38 characters. Example: "   Extra" (8) and
                                // "(1,50)" (6) give 14, so 24 spaces.
                                int contaVar = 0;
                                if (contafiglioprimaC < 38)
                                {
                                    contaVar = 38 - contafiglioprimaC;
                                    strrVar = strrVar + figliC + "".PadRight(contaVar) + prezzoArtC + "\n";
                                }
                                else
                                {
                                    // A variant too long for one line keeps its text and puts the
                                    // price on the next line: "\n" padded to 39 minus the price
                                    // length gives a line break plus spaces, so "(1,50)" ends at
                                    // column 38.
                                    strrVar = strrVar + figliC + "\n".PadRight(39 - prezzoArtC.Length) + prezzoArtC + "\n";
                                }



                            }
                            vrid.Close();

                            strVar += strrVar;
                        }
                        
                    }
                    rRc.Close();

                    
                    strCom = "SELECT SUM(a.qta),SUM(a.prezzoTotale) " +
                        "FROM tabContiTemp a " +
                        "WHERE a.codConto = ? AND a.NTAVOLO = ?"+ctrlStampaPreconto;

                    OleDbCommand cmdRcTot = new OleDbCommand(strCom, cn);
                    cmdRcTot.Parameters.AddWithValue("?", nConto ?? string.Empty);
                    cmdRcTot.Parameters.AddWithValue("?", nTavolo ?? string.Empty);
                    OleDbDataReader rRcFin = cmdRcTot.ExecuteReader();

                    string totale = string.Empty;

                    while (rRcFin.Read())
                    {
                        string ptotale = rRcFin[0].ToString();
                        string totaleSingolo = rRcFin[1].ToString();

                        // The total printed is the sum of all line totals, covers included; with
                        // several rows the last one read is kept.
                        totale = decimal.Parse(totaleSingolo).ToString("N02");
                        

                    }
                    rRcFin.Close();


                    // These lines use the escape sequences of the ESC/POS printer command set:
                    // reset, centring for the header, back to left alignment, and print mode
                    // changes before each text line.
                    sw.WriteLine('\u001b' + "@");
                    sw.WriteLine('\u001b' + "a" + (char)1);
                    // The second field of stpPreconti set to "1" adds the header text built by
                    // clsFunc; "0" omits it.
                    string myIntest = cnf.AppSettings.Settings["stpPreconti"].Value.ToString().Split('|')[1].ToString();
                    if (myIntest == "1") {
                        string printHeader = fn.intestazioneStampe("1");
                        sw.WriteLine(printHeader);
                    }
                    if (myIntest == "0") {
                        fn.logger(3, "Intestazione su preconto esclusa per parametro attivo");
                    }

                    sw.WriteLine('\u001b' + "a" + '\0');
                    sw.WriteLine('\u001b' + "!" + '\0' + System.DateTime.Now.ToString("dd/MM/yyyy HH.mm"));

                    sw.WriteLine('\u001b' + "!" + " " + cnf.AppSettings.Settings["descPrec"].Value.ToString());

                    if (nTavolo != "0")
                    {
                        sw.WriteLine('\u001b' + "!" + '\0' + "TAVOLO " + nTavolo);
                    }

                    // The second field of printNomeOperatore set to "1" prints the operator's
                    // name.
                    if (cnf.AppSettings.Settings["printNomeOperatore"].Value.ToString().Split('|')[1].ToString() == "1")
                    {
                        sw.WriteLine('\u001b' + "!" + '\0' + "Operatore: " + nomeOperatore);
                    }


                    sw.WriteLine('\u001b' + "!" + '\0' + "".PadLeft(40, Convert.ToChar("-")));


                    sw.WriteLine(strVar);
                    sw.WriteLine('\u001b' + "!" + '\0' + "".PadLeft(40, Convert.ToChar("-")));

                    if (nCopFinale > 0)
                    {
                        sw.WriteLine('\u001b' + "!" + " ");
                        sw.WriteLine('\u001b' + "!" + '\0' + "COPERTI: " + nCopFinale.ToString() + "x" + copUnitario.ToString("N02") + " Tot. " + copTotale.ToString("N02"));
                    }

                    sw.WriteLine('\u001b' + "!" + " ");
                    sw.WriteLine('\u001b' + "!" + " " + "Totale:  " + totale);

                    if (nCopFinale > 0)
                    {
                        // Total per person. Example: a total of 60,00 for 4 covers prints 15,00.
                        decimal totEpax = decimal.Parse(totale) / nCopFinale;
                        sw.WriteLine('\u001b' + "!" + '\0' + "Totale a Persona: " + totEpax.ToString("N02"));
                    }
                    // GS V B1 is the ESC/POS paper-cut command, so the pre-bill ends with a cut.
                    sw.WriteLine('\u001D' + "VB1");
                    sw.Close();
                    

                }

                // The fiscal register path: the file is first written in the service's working
                // directory in append mode, then copied to the register folder and deleted.
                if (cnf.AppSettings.Settings["UsaStampanteExtra"].Value.ToString() == "0"){
                    
                    StreamWriter sw = new StreamWriter("PRECONTO_T_"+nTavolo+".txt", true);
                    // The first lines of each format open the document and print the title, table,
                    // optional operator and time; their codes are the register's own format and
                    // are written as given.
                    if (cnf.AppSettings.Settings["tipoReg"].Value.ToString() == "OLIVETTI"){
                        
                        sw.WriteLine("912;1");
                        sw.WriteLine("1306;2");
                        sw.WriteLine("1320;2");
                        sw.WriteLine("112 ;" + cnf.AppSettings.Settings["descPrec"].Value.ToString());
                        sw.WriteLine("112 ;TAVOLO " + nTavolo);
                        if (cnf.AppSettings.Settings["printNomeOperatore"].Value.ToString().Split('|')[1].ToString() == "1"){
                            sw.WriteLine("112 ;OPERATORE " + nomeOperatore);
                        }
                        sw.WriteLine("112 ;");
                        sw.WriteLine("112 ;" + System.DateTime.Now.ToString());
                        sw.WriteLine("112 ;");
                    }
                    if (cnf.AppSettings.Settings["tipoReg"].Value.ToString() == "OLIVETTI_300"){

                        sw.WriteLine("j");
                        string printHeader = fn.intestazioneStampe("1");
                        sw.WriteLine(printHeader);
                        sw.WriteLine("\"" + cnf.AppSettings.Settings["descPrec"].Value.ToString() + "@");
                        sw.WriteLine("\"TAVOLO  " + nTavolo + "\"@");
                        if (cnf.AppSettings.Settings["printNomeOperatore"].Value.ToString().Split('|')[1].ToString() == "1")
                        {
                            sw.WriteLine("\"OPERATORE  " + nomeOperatore + "\"@");
                        }
                        sw.WriteLine("\" \"@");
                        sw.WriteLine("\"" + System.DateTime.Now.ToString() + "\"@");
                        sw.WriteLine("\" \"@");

                    }
                    if (cnf.AppSettings.Settings["tipoReg"].Value.ToString() == "ZIP"){

                        sw.WriteLine("NOFIS APRI,SOLOSCO");
                        sw.WriteLine("NOFIS RIGA='" + cnf.AppSettings.Settings["descPrec"].Value.ToString() + "'");
                        sw.WriteLine("NOFIS RIGA='TAVOLO " + nTavolo + "'");
                        if (cnf.AppSettings.Settings["printNomeOperatore"].Value.ToString().Split('|')[1].ToString() == "1"){
                            sw.WriteLine("NOFIS RIGA='OPERATORE " + nomeOperatore + "'");
                        }
                        sw.WriteLine("NOFIS RIGA=''");
                        sw.WriteLine("NOFIS RIGA='" + System.DateTime.Now.ToString() + "'");
                        sw.WriteLine("NOFIS RIGA=''");
                    }


                    strconn = System.Configuration.ConfigurationManager.ConnectionStrings[1].ToString();
                    cn.ConnectionString = strconn;
                    cn.Open();
                    // Reads the raw lines with SELECT *, so the columns below are taken by their
                    // position in TABCONTITEMP.
                    strCom = "SELECT * FROM tabContiTemp WHERE codConto = ? AND NTAVOLO = ?";

                    OleDbCommand cmdRc = new OleDbCommand(strCom, cn);
                    cmdRc.Parameters.AddWithValue("?", nConto ?? string.Empty);
                    cmdRc.Parameters.AddWithValue("?", nTavolo ?? string.Empty);
                    OleDbDataReader rRc = cmdRc.ExecuteReader();
                    fn.logger(4, cmdRc.CommandText);

                    while (rRc.Read())
                    {
                        fn.logger(4, "Quantità: " + rRc[1].ToString() + " Descrizione: " + rRc[4].ToString() + " Prezzo: " + rRc[5].ToString());

                        string strrVar = "";
                        int qa = int.Parse(rRc[1].ToString());
                        string desc = rRc[4].ToString();
                        decimal prezzo = decimal.Parse(rRc[5].ToString());
                        decimal prezzoTotale = decimal.Parse(rRc[6].ToString());
                        string iv = rRc[7].ToString();


                        if (cnf.AppSettings.Settings["tipoReg"].Value.ToString() == "OLIVETTI") {
                            // The description is padded to 20 characters and then cut to 19, with
                            // single quotes doubled first; any comma in the formatted price
                            // becomes a dot. Example: 3,50 prints as "3.50".
                            sw.WriteLine("1321;" + qa.ToString() + " " + desc.PadRight(20).Replace("'", "''").Remove(19) + " " + prezzo.ToString("N02").Replace(",", "."), false);
                        }
                        if (cnf.AppSettings.Settings["tipoReg"].Value.ToString() == "OLIVETTI_300") {
                            sw.WriteLine("\"" + qa.ToString() + " " + desc.PadRight(20).Replace("'", "''").Remove(19) + " " + prezzo.ToString("N02").Replace(",", ".") + "\"@", false);
                        }
                        if (cnf.AppSettings.Settings["tipoReg"].Value.ToString() == "ZIP"){
                            sw.WriteLine("NOFIS RIGA='" + qa.ToString() + " " + desc.PadRight(20).Replace("'", "''").Remove(19) + " " + prezzo.ToString("N02").Replace(",", ".") + "'", false);
                        }
                        // strrVar is always empty at this point, so only viewVarInPreConti decides
                        // whether variants are printed; column 16 of the row is taken as the
                        // movement id.
                        if (cnf.AppSettings.Settings["viewVarInPreConti"].Value.ToString() == "1" && strrVar !="0")
                        {
                            OleDbCommand vcmd = new OleDbCommand("SELECT DESCVAR,PREZZOVAR FROM TAB_CONTI_VARIANTI WHERE IDMOVIMENTO=? AND CODCONTO=?", cn);
                            vcmd.Parameters.AddWithValue("?", rRc[16].ToString());
                            vcmd.Parameters.AddWithValue("?", nConto ?? string.Empty);
                            OleDbDataReader vrid = vcmd.ExecuteReader();

                            while (vrid.Read())
                            {
                                fn.logger(4, "Variante: " + vrid[0].ToString() + " Prezzo: " + vrid[1].ToString());

                                if (cnf.AppSettings.Settings["tipoReg"].Value.ToString() == "OLIVETTI"){
                                    // Variant text is padded to 16 and cut to 14 characters, with
                                    // the price in brackets and a dot as decimal separator.
                                    sw.WriteLine("1321; " + vrid[0].ToString().PadRight(16).Replace("'", "''").Remove(14) + " (" + decimal.Parse(vrid[1].ToString()).ToString("N02").Replace(",", ".") + ")", false);

                                }
                                if (cnf.AppSettings.Settings["tipoReg"].Value.ToString() == "OLIVETTI_300"){
                                    sw.WriteLine("\" " + vrid[0].ToString().PadRight(16).Replace("'", "''").Remove(14) + " (" + decimal.Parse(vrid[1].ToString()).ToString("N02").Replace(",", ".") + ")\"@", false);
                                }

                                if (cnf.AppSettings.Settings["tipoReg"].Value.ToString() == "ZIP")
                                {
                                    sw.WriteLine("NOFIS RIGA=' " + vrid[0].ToString().PadRight(16).Replace("'", "''").Remove(14) + " (" + decimal.Parse(vrid[1].ToString()).ToString("N02").Replace(",", ".") + ")'", false);

                                }

                            }
                            vrid.Close();
                        }


                    }
                    rRc.Close();

                    
                    
                    if (cnf.AppSettings.Settings["tipoReg"].Value.ToString() == "OLIVETTI"){

                        if (nCopFinale > 0)
                        {
                            sw.WriteLine("112; ");
                            sw.WriteLine("112;Coperto: " + nCopFinale.ToString() + "x" + copUnitario.ToString("N02") + " Tot. " + copTotale.ToString("N02"));
                        }

                        // The total printed here is the one from the first grouped query, which
                        // follows the same zero-price rule.
                        sw.WriteLine("112 ;");
                        sw.WriteLine("112 ;TOTALE  " + totPrec);

                        if (nCopFinale > 0)
                        {
                            // The total per person is printed only when the total is above zero;
                            // otherwise only a log line is written.
                            if (decimal.Parse(totPrec) > 0)
                            {
                                decimal totEpax = decimal.Parse(totPrec) / nCopFinale;
                                sw.WriteLine("112 ;Totale a Persona " + totEpax.ToString("N02"));
                            }
                            if (decimal.Parse(totPrec) <= 0)
                            {
                                fn.logger(2, "Totale Conto Insufficente per suddivisione coperti in Preconto");
                            }
                        }



                        sw.WriteLine("1321");
                        sw.Close();
                    }
                    if (cnf.AppSettings.Settings["tipoReg"].Value.ToString() == "OLIVETTI_300"){

                        if (nCopFinale > 0)
                        {
                            sw.WriteLine("\" \"@");
                            sw.WriteLine("\"Coperto: " + nCopFinale.ToString() + "x" + copUnitario.ToString("N02") + " Tot. " + copTotale.ToString("N02") + "\"@");
                        }

                        sw.WriteLine("\" \"@");
                        sw.WriteLine("\"Totale  " + totPrec + "\"@");

                        if (nCopFinale > 0)
                        {
                            if (decimal.Parse(totPrec) > 0)
                            {
                                decimal totEpax = decimal.Parse(totPrec) / nCopFinale;
                                sw.WriteLine("\"Totale a Persona " + totEpax.ToString("N02") + "\"@");
                            }
                            if (decimal.Parse(totPrec) <= 0)
                            {
                                fn.logger(2, "Totale Conto insufficentye per suddivisione coperti in Preconto");
                            }

                        }



                        sw.WriteLine("J");
                        sw.Close();
                    }
                    if (cnf.AppSettings.Settings["tipoReg"].Value.ToString() == "ZIP")
                    {
                        if (nCopFinale > 0)
                        {
                            sw.WriteLine("NOFIS RIGA=' '");
                            sw.WriteLine("NOFIS RIGA='Coperto: " + nCopFinale.ToString() + "x" + copUnitario.ToString("N02") + " Tot. " + copTotale.ToString("N02") + "'");
                        }

                        sw.WriteLine("NOFIS RIGA=' '");
                        sw.WriteLine("NOFIS RIGA='TOTALE " + totPrec + "'");

                        if (nCopFinale > 0)
                        {
                            if (decimal.Parse(totPrec) > 0)
                            {
                                decimal totEpax = decimal.Parse(totPrec) / nCopFinale;
                                sw.WriteLine("NOFIS RIGA='Totale a Persona " + totEpax.ToString("N02") + "'");
                            }
                            if (decimal.Parse(totPrec) <= 0)
                            {
                                fn.logger(2, "Totale Conto insufficentye per suddivisione coperti in Preconto");
                            }

                        }

                        sw.WriteLine("NOFIS CHIUDI ");
                        sw.Close();
                    }


                    if (cnf.AppSettings.Settings["tipoReg"].Value.ToString() == "OLIVETTI")
                    {
                        // Copying with overwrite off fails if a file of the same name is still in
                        // the register folder, and the error is then reported as "1|...". For this
                        // format the history flag is read from this service's config, while the
                        // two other formats read it from the Cassa.exe config.
                        System.IO.File.Copy("PRECONTO_T_" + nTavolo + ".txt", cnf.AppSettings.Settings["pathScontrini"].Value.ToString() + Path.DirectorySeparatorChar + "PRECONTO_T_" + nTavolo + ".txt", false);

                        if (bool.Parse(System.Configuration.ConfigurationManager.AppSettings["salvaStoricoScontrini"]))
                        {

                            if (!Directory.Exists(cnf.AppSettings.Settings["pathStoricoScontrini"].Value.ToString())) {
                                Directory.CreateDirectory(cnf.AppSettings.Settings["pathStoricoScontrini"].Value.ToString());

                            }

                            System.IO.File.Copy("PRECONTO_T_" + nTavolo + ".txt", cnf.AppSettings.Settings["pathStoricoScontrini"].Value.ToString() + Path.DirectorySeparatorChar + "PRECONTO_T_" + nTavolo + ".txt", true);
                        }

                        System.IO.File.Delete("PRECONTO_T_" + nTavolo + ".txt");
                    }
                    if (cnf.AppSettings.Settings["tipoReg"].Value.ToString() == "ZIP")
                    {
                        // The ZIP format is always handed over under the fixed name scontrino.txt,
                        // while the history copy keeps the table's name.
                        System.IO.File.Copy("PRECONTO_T_" + nTavolo + ".txt", cnf.AppSettings.Settings["pathScontrini"].Value.ToString() + Path.DirectorySeparatorChar + "scontrino.txt", false);
                        if (bool.Parse(cnf.AppSettings.Settings["salvaStoricoScontrini"].Value.ToString()))
                        {

                            if (!Directory.Exists(cnf.AppSettings.Settings["pathStoricoScontrini"].Value.ToString()))
                            {
                                Directory.CreateDirectory(cnf.AppSettings.Settings["pathStoricoScontrini"].Value.ToString());

                            }

                            System.IO.File.Copy("PRECONTO_T_" + nTavolo + ".txt", cnf.AppSettings.Settings["pathStoricoScontrini"].Value.ToString() + Path.DirectorySeparatorChar + "PRECONTO_T_" + nTavolo + ".txt", true);

                        }
                        System.IO.File.Delete("PRECONTO_T_" + nTavolo + ".txt");
                    }

                    if (cnf.AppSettings.Settings["tipoReg"].Value.ToString() == "OLIVETTI_300")
                    {
                        // OLIVETTI_300 files are handed over with the .SC extension, both in the
                        // register folder and in the history.
                        System.IO.File.Copy("PRECONTO_T_" + nTavolo + ".txt", cnf.AppSettings.Settings["pathScontrini"].Value.ToString() + Path.DirectorySeparatorChar + "PRECONTO_T_" + nTavolo + ".SC", false);
                        if (bool.Parse(cnf.AppSettings.Settings["salvaStoricoScontrini"].Value.ToString()))
                        {

                            if (!Directory.Exists(cnf.AppSettings.Settings["pathStoricoScontrini"].Value.ToString()))
                            {
                                Directory.CreateDirectory(cnf.AppSettings.Settings["pathStoricoScontrini"].Value.ToString());

                            }

                            System.IO.File.Copy("PRECONTO_T_" + nTavolo + ".txt", cnf.AppSettings.Settings["pathStoricoScontrini"].Value.ToString() + Path.DirectorySeparatorChar + "PRECONTO_T_" + nTavolo + ".SC", true);

                        }
                        System.IO.File.Delete("PRECONTO_T_" + nTavolo + ".txt");
                    }
                }
                
                fn.logger(3, "Impostazione Tavolo a PRECONTO per tavolo " + nTavolo);
                // Marks the table PRECONTO whichever printing path ran; the UPDATE is run through
                // ExecuteReader and the reader closed at once.
                OleDbCommand cmdStp = new OleDbCommand("UPDATE TABTAVOLI SET STATO='PRECONTO' where numero =?", cn);
                cmdStp.Parameters.AddWithValue("?", nTavolo ?? string.Empty);
                OleDbDataReader rStp = cmdStp.ExecuteReader();
                rStp.Close();
                cn.Close();

                fn.logger(2, "-".PadRight(100, '-'));
                return "0|Preconto Creato";
            }
            catch (Exception ex)
            {

                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);

                string error = "1|" + ex.Message;
                if (cn.State != ConnectionState.Closed) {
                    cn.Close();
                }
                fn.logger(1, "-".PadRight(100, '-'));
                return error;
            }

        }

        /// <summary>
        /// Returns the printable view of a bill from clsConti, from the live or the history
        /// database according to usaStorico, in the given language. Requires the Central Manager
        /// key. Cached 60 seconds per argument set, so a bill changed within that time may show its
        /// earlier view.
        /// </summary>
        [WebMethod(Description = "", EnableSession = false, CacheDuration=60)]
        public string getBillView(string nConto, string usaStorico, string lang, string apiKey) {

            

            string result = string.Empty;

            clsFunc fn = new clsFunc();
            clsConti fnc = new clsConti();

            try {

                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());

                fn.logger(2, "Visualizzazione Conto: " + nConto + " da DB: " + usaStorico);
                fn.logger(2, "Ceck API Key");
                if (apiKey != "YOUR_CENTRAL_MANAGER_API_KEY".GetHashCode().ToString())
                {
                    throw new Exception("Incorrect API Key");
                }
                string viewOutput = string.Empty;
                viewOutput = fnc.getBillView(nConto, usaStorico, lang);
                fn.logger(3, "-".PadRight(100, '-'));

                return viewOutput;

            }
            catch (Exception ex)
            {

                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);

                string error = "1|" + ex.Message;
                fn.logger(1, "-".PadRight(100, '-'));
                return error;

            }
        }

        /// <summary>
        /// Sends a bill by email through Controller.Mail after checking the reports key; the
        /// controller's Result is returned as-is, and errors become Code -1 with the message.
        /// </summary>
        [WebMethod]
        public Result SendMailConto(string tipoConto, string numeroConto,string codConto, string destinatario, string usaStorico, string language, string apiKey){

            clsFunc fn = new clsFunc();
            try {

                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());
                fn.logger(2, "Send mail balance code [" + numeroConto + "] type [" + tipoConto + "]");
                fn.logger(2, "Ceck API Key");
                if (apiKey != "YOUR_REPORTS_API_KEY")
                {
                    throw new Exception("Incorrect API Key");
                }
                Controller.Mail fnc = new Controller.Mail();

                Result r = fnc.SendMailConto(tipoConto, numeroConto, codConto, destinatario, usaStorico, language);
                fn.logger(3, "Service completed");
                fn.logger(3, "-".PadRight(100, '-'));
                return r;

            }
            catch (Exception ex) {
                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);
                fn.logger(1, "-".PadRight(100, '-'));

                return new Result { Code = -1, Description = ex.Message };

            }
            

        }

        /// <summary>
        /// Returns sales statistics for a time range from the chosen database after the reports key
        /// check; errors give a Selling object with only Result set to -1.
        /// </summary>
        [WebMethod(Description = "", EnableSession =false)]
        public Models.APIs.Statistics.Selling GetSellingFlowData(DateTime timestampStart, DateTime timestampEnd, string db, string apiKey) {
            
            clsFunc fn = new clsFunc();
            try
            {   
                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());
                fn.logger(2, "GetSellingFlowData Database " + db + " period from " + timestampStart.ToString() + " perdioTo " + timestampEnd.ToString());
                fn.logger(2, "Ceck API Key");
                if (apiKey != "YOUR_REPORTS_API_KEY")
                {
                    throw new Exception("Incorrect API Key");
                }
                
                Models.APIs.Statistics.Selling r = fn.GetSellingFlowData(timestampStart, timestampEnd, db);

                fn.logger(3, "Service completed");
                fn.logger(3, "-".PadRight(100, '-'));
                return r;
                
            }
            catch (Exception ex)
            {
                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);
                fn.logger(1, "-".PadRight(100, '-'));

                return new Models.APIs.Statistics.Selling { Result = new Result { Code = -1, Description = ex.Message } };

            }
        }

        /// <summary>
        /// Returns cash-flow statistics for a time range and database; same key and error shape as
        /// GetSellingFlowData.
        /// </summary>
        [WebMethod(Description = "", EnableSession=false)]
        public Models.APIs.Statistics.Cash GetCashFlowData(DateTime timestampStart, DateTime timestampEnd, string db, string apiKey)
        {

            clsFunc fn = new clsFunc();
            try
            {
                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());
                fn.logger(2, "GetCashFlowData Database " + db + " period from " + timestampStart.ToString() + " perdioTo " + timestampEnd.ToString());
                fn.logger(2, "Ceck API Key");
                if (apiKey != "YOUR_REPORTS_API_KEY")
                {
                    throw new Exception("Incorrect API Key");
                }

                Models.APIs.Statistics.Cash r = fn.GetCashFlowData(timestampStart, timestampEnd, db);

                fn.logger(3, "Service completed");
                fn.logger(3, "-".PadRight(100, '-'));
                return r;

            }
            catch (Exception ex)
            {
                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);
                fn.logger(1, "-".PadRight(100, '-'));

                return new Models.APIs.Statistics.Cash { Result = new Result { Code = -1, Description = ex.Message } };

            }
        }
        
        /// <summary>
        /// Validates a VAT number for a country through clsFunc and logs the response code. On
        /// exception the status carries code 1 and the stack trace in the description.
        /// </summary>
        [WebMethod]
        public companyDetails getVatDetails(string countryCode, string vatCode, string language){

            clsFunc fn = new clsFunc();
            companyDetails output = new companyDetails();
            try {

                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());
                fn.logger(2, "Get Vat Code validation: Country Code: " + countryCode + " Vat Code: " + vatCode + " Language: "+language);
                output =  fn.getVatDetails(countryCode, vatCode, language);
                fn.logger(4, string.Format("Response Code {0} Error Description: {1}", output.status.ERROR_CODE, output.status.ERROR_DESCRIPTION));
                fn.logger(3, "-".PadRight(100, '-'));

                return output;

            }
            catch (Exception ex) {
                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);
                output.status.ERROR_CODE = 1;
                output.status.ERROR_DESCRIPTION = ex.StackTrace;

                return output;
            }
        }

        /// <summary>
        /// Looks up a customer by customer code or card code through clsFunc; on failure the status
        /// carries -1 and the message.
        /// </summary>
        [WebMethod]
        public customerDetails getCustomerDetails(string codCli, string codCard)
        {

            string output = string.Empty;
            clsFunc fn = new clsFunc();
            customerDetails output1 = new customerDetails();

            try
            {

                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());
                fn.logger(3, "Get Customer details Cod. Cli: " + codCli + " Cod. Card: " + codCard);
             
                
                output1 = fn.getCustomerDetails(codCli, codCard);


                fn.logger(3, "-".PadRight(100, '-'));

                return output1;

            }
            catch (Exception ex) {

                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);
                
                output1.status.ERROR_CODE = -1;
                output1.status.ERROR_DESCRIPTION = ex.Message;
                
                return output1;


            }


        }

        /// <summary>
        /// Loads a list of customers through clsFunc and returns its status; an exception gives
        /// code 1 and the message.
        /// </summary>
        [WebMethod]
        public executionStatus loadCustomerList(List<customerTable> customers) {

            clsFunc fn = new clsFunc();
            try
            {

                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());

                executionStatus executionStatus = fn.loadCustomerList(customers);

                fn.logger(3, executionStatus.ERROR_DESCRIPTION);
                fn.logger(3, "-".PadRight(100, '-'));

                return executionStatus;

            }
            catch (Exception ex)
            {
                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);

                return new executionStatus
                {
                    ERROR_CODE = 1,
                    ERROR_DESCRIPTION = ex.Message

                };

            }
        }

        /// <summary>
        /// Returns the promotions that apply for a till, operator, amount and account. Cached 600
        /// seconds per argument set, so promotion changes can take up to ten minutes to show. On
        /// error the list holds one promo carrying STATUS_CODE 1 and a promo_count of 0.
        /// </summary>
        [WebMethod(CacheDuration =600)]
        public List<promo> getPromos(string codCassa, string codOperatore, string value, string codConto){
            
            string promoList = string.Empty;
            clsFunc fn = new clsFunc();
            DataSet ds = new DataSet();
            
            try {

                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());

                List<promo> pList = fn.getPromo(codCassa, codOperatore, value, codConto);

                fn.logger(3, "Elementi promo ritornati: " + pList.Count.ToString());


                fn.logger(3, "-".PadRight(100, '-'));
               
                return pList;
            }
            catch (Exception ex)
            {
                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);

                return new List<promo>
                {
                    new promo
                    {
                        STATUS_DESCRIPTION = ex.Message,
                        STATUS_CODE = 1,
                        promo_count = 0
                    }
                };
            }

        }

        /// <summary>
        /// Returns the licence details from clsFunc. Cached 600 seconds; errors give STATUS_CODE 1
        /// and the message.
        /// </summary>
        [WebMethod(CacheDuration = 600)]
        public licenseDetails getLicenseDetails() {

            clsFunc fn = new clsFunc();
            
            try
            {

                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());


                licenseDetails lccDetails = fn.getLicenseDetails();
                fn.logger(3, "-".PadRight(100, '-'));

                return lccDetails;
            }
            catch (Exception ex)
            {
                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);

                return new licenseDetails { 
                    STATUS_DESCRIPTION=ex.Message,
                    STATUS_CODE=1
                };
            }

        }

        /// <summary>
        /// Writes a text file on the server through clsFunc, which decides the final path from
        /// path, fileName and useTmp; its "code|text" result is returned unchanged.
        /// </summary>
        [WebMethod]
        public string writeFileOnServer(string codCassa, string codOperatore, string text, string fileName, string path, string useTmp)
        {

            string result = string.Empty;
            clsFunc fn = new clsFunc();
            DataSet ds = new DataSet();

            try
            {   
                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());

                result = fn.writeFileOnServer(codCassa, codOperatore, text, fileName, path, useTmp);

               
                fn.logger(4, result);
                fn.logger(3, "-".PadRight(100, '-'));

                return result;
            }
            catch (Exception ex)
            {
                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);
                result = "1|" + ex.Message;

                fn.logger(1, "-".PadRight(100, '-'));

                return result;
            }
        }

        /// <summary>
        /// Prints the order summary of an account through clsFunc; returns its string, or "1|" with
        /// the message if it throws.
        /// </summary>
        [WebMethod(Description = "", EnableSession = false)]
        public string stampaRiepilogoComanda(string nConto, string numTavolo, string codSala, string descrizioneTavolo){

            string output = string.Empty;
            clsFunc fn = new clsFunc();

            try
            {

                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());



                output = fn.stampaRiepilogoComanda(nConto, numTavolo,codSala,descrizioneTavolo);
                
                fn.logger(3, "-".PadRight(100, '-'));
                return output;
            }
            catch (Exception ex)
            {

                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);
                string errOut = "1|" + ex.Message ;
                
                fn.logger(1, "-".PadRight(100, '-'));
                return errOut;
            }
        }

        /// <summary>
        /// Second version of the order summary print, which also receives the operator's name; same
        /// error convention.
        /// </summary>
        [WebMethod(Description = "", EnableSession = false)]
        public string stampaRiepilogoComanda_V2(string nConto, string numTavolo, string codSala, string descrizioneTavolo, string nomeOperatore)
        {

            string output = string.Empty;
            clsFunc fn = new clsFunc();

            try
            {

                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());



                output = fn.stampaRiepilogoComanda_V2(nConto, numTavolo, codSala, descrizioneTavolo, nomeOperatore);

                fn.logger(3, "-".PadRight(100, '-'));
                return output;
            }
            catch (Exception ex)
            {

                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);
                string errOut = "1|" + ex.Message;

                fn.logger(1, "-".PadRight(100, '-'));
                return errOut;
            }
        }

        /// <summary>
        /// Records a charge to a hotel room: inserts a row into TAB_MOVIMENTI_CAMERE, then appends
        /// "room|account|total|description" to the file named by outFileCamere in the Cassa.exe
        /// config. Returns "0|Completato" or "1|" and the error.
        /// </summary>
        [WebMethod(Description = "", EnableSession = false)]
        public string traceAddebitoCamera(string nCamera, string nConto, string totale, string descrizione, string codiceCassa)
        {

            clsFunc fn = new clsFunc();
            fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());
            OleDbConnection cn = new OleDbConnection();
            cn.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings[1].ToString();

            DataSet ds = new DataSet();

            try
            {

                string strConn = string.Empty;

                System.Configuration.Configuration cnf = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationManager.AppSettings["pathGarlalinCashLight"].ToString() + "\\Cassa.exe");

                fn.logger(3, "Inizio Inserimento Movimento Camera Conto: " + nConto + " a Camera:" + nCamera);
                // The insert time is written as an Access date literal between # signs, month
                // first; the five placeholders are bound in column order.
                strConn = "insert into TAB_MOVIMENTI_CAMERE (CAMERA,DESCRIZIONE,VALORE,CODCONTO,TIMEINS,CODCASSA) VALUES(?,?,?,?,#" + DateTime.Now.ToString("MM/dd/yyyy HH.mm.ss") + "#,?)";

                cn.Open();
                OleDbCommand cmd = new OleDbCommand(strConn, cn);
                cmd.Parameters.AddWithValue("?", nCamera ?? string.Empty);
                cmd.Parameters.AddWithValue("?", descrizione ?? string.Empty);
                cmd.Parameters.AddWithValue("?", totale ?? string.Empty);
                cmd.Parameters.AddWithValue("?", nConto ?? string.Empty);
                cmd.Parameters.AddWithValue("?", codiceCassa ?? string.Empty);
                fn.logger(4, cmd.CommandText);
                cmd.ExecuteNonQuery();
                cn.Close();

                fn.logger(3, "Clean GC");
                GC.Collect();
                GC.WaitForPendingFinalizers();

                fn.logger(3, "Inizio Preparazione File di Export Conto: " + nConto + " a Camera:" + nCamera);
                string outFile = cnf.AppSettings.Settings["outFileCamere"].Value.ToString();

                if (!File.Exists(outFile))
                {
                    fn.logger(3, "Creazione Nuovo File " + outFile);
                }

                fn.logger(4, "Scrittura su file: " + outFile + " " + nCamera + "|" + nConto + "|" + totale + "|" + descrizione);
                // Opening in append mode creates the file if it does not exist, so the existence
                // check only decides whether a creation line is logged.
                StreamWriter sw = new StreamWriter(outFile, true);
                
                sw.WriteLine(nCamera + "|" + nConto + "|" + totale + "|" + descrizione);

                sw.Close();
                fn.logger(4, "Scrittura su file: " + outFile + " completata");
                fn.logger(3, "-".PadRight(100, '-'));
                return "0|Completato";
            }
            catch (Exception ex)
            {

                if (cn.State != ConnectionState.Closed)
                {
                    cn.Close();
                }
                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);
                fn.logger(1, "-".PadRight(100, '-'));
                return "1|" + ex.Message;

            }
        }
        
        /// <summary>
        /// Prepares the print of a table's description through clsFunc; the "code|text" result is
        /// returned as-is.
        /// </summary>
        [WebMethod]
        public string preparaStampaDescrizioneTavolo(string codSalaIn, string numeroTavoloIn, string descrizionePrenotazioneIn, string nContoIn, string nomeOperatoreIn)
        {
            
            string output = string.Empty;
            clsFunc fn = new clsFunc();

            try
            {

                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());

                string output1 = fn.preparaStampaDescrizioneTavolo(codSalaIn, numeroTavoloIn, descrizionePrenotazioneIn, nContoIn, nomeOperatoreIn);
                fn.logger(3, "-".PadRight(100, '-'));
                return output1;
            }
            catch (Exception ex)
            {

                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);
                string output1 = "1|" + ex.Message;
                fn.logger(1, "-".PadRight(100, '-'));
                return output1;

            }
        }

        /// <summary>
        /// Prepares the kitchen orders of an account through clsFunc; emettiLaComanda is passed on
        /// to say whether they are issued. Errors give "1|" and the message.
        /// </summary>
        [WebMethod(Description = "", EnableSession = false)]
        public string preparaComande(string nConto, string numTavolo, bool emettiLaComanda, string nomeOperatore, string descrizioneTavolo, string codSala)
        {

            string output = string.Empty;
            clsFunc fn = new clsFunc();


            try
            {
                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());

                output = fn.preparaComande(nConto, numTavolo, emettiLaComanda, nomeOperatore, descrizioneTavolo, codSala);

                fn.logger(3, "-".PadRight(100, '-'));

                return output;
            }
            catch (Exception ex)
            {

                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);
                string output1 = "1|" + ex.Message;
                fn.logger(1, "-".PadRight(100, '-'));
                return output1;

            }
        }

        /// <summary>
        /// Returns this service's assembly version as text, in the major.minor.build.revision form,
        /// or "1|" with the error.
        /// </summary>
        [WebMethod(Description = "Get WS Version Information", EnableSession = false)]
        public string getWsInformation() {

            string output = string.Empty;

            clsFunc fn = new clsFunc();

            try
            {

                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());
                fn.logger(2, "Get Assembply Information");

                output = typeof(garlalinCashLightCtrl).Assembly.GetName().Version.ToString();

                fn.logger(2, output);
                fn.logger(3, "-".PadRight(100, '-'));

                return output;
            }
            catch (Exception ex)
            {
                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);
                output = "1|" + ex.Message;
                fn.logger(1, "-".PadRight(100, '-'));
                return output;

            }
        }

        /// <summary>
        /// Returns the assembly version and the physical root folder in a WSInformation object with
        /// Result 0 and "Ok".
        /// </summary>
        [WebMethod(Description = "", EnableSession = false)]
        public WSInformation getWsDetails() {
            clsFunc fn = new clsFunc();

            try
            {

                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());
                fn.logger(2, "Get Assembply Information");


                string wsVersion = typeof(garlalinCashLightCtrl).Assembly.GetName().Version.ToString();
                
                
                WSInformation output = new WSInformation();
                output.Version = wsVersion;
                output.Path = Server.MapPath("/");

                output.Result.Code = 0;
                output.Result.Description = "Ok";

                fn.logger(3, "-".PadRight(100, '-'));

                return output;

            }
            catch (Exception ex)  {
                
                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);
                fn.logger(1, "-".PadRight(100, '-'));

                return new WSInformation { Result = new Result { Code = -1, Description = ex.Message } };


            }
        }

        /// <summary>
        /// Asks clsConti for the order number of the given request type and state parameter; the
        /// printer code is optional and may be null.
        /// </summary>
        [WebMethod(Description = "", EnableSession = false)]
        public string getPreparationOrderNumber(string requestType, string statusParameter, string codStampante=null)
        {

            string output = string.Empty;

            clsFunc fn = new clsFunc();
            clsConti fnc = new clsConti();

            try
            {

                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());

                output = fnc.trovaNumeroComanda(requestType, statusParameter, codStampante);
                fn.logger(3, "-".PadRight(100, '-'));

                return output;
            }
            catch (Exception ex)
            {

                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);

                string output1 = "1|" + ex.Message;
                fn.logger(1, "-".PadRight(100, '-'));
                return output1;

            }
        }

        /// <summary>
        /// Prepares the cancellation orders of an account through clsFunc.preparaStorni, with the
        /// same issue flag as preparaComande.
        /// </summary>
        [WebMethod(Description = "", EnableSession = false)]
        public string preparaStorniComande(string nConto, string numTavolo, bool emettiLaComanda, string nomeOperatore, string codSala){
            
            string output = string.Empty;
            clsFunc fn = new clsFunc();

            try
            {

                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());

                output = fn.preparaStorni(nConto, numTavolo, emettiLaComanda, nomeOperatore, codSala);

                fn.logger(3, "-".PadRight(100, '-'));

                return output;


            }
            catch (Exception ex)
            {

                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);

                string output1 = "1|" + ex.Message;
                fn.logger(1, "-".PadRight(100, '-'));
                return output1;


            }
        }

        /// <summary>
        /// Creates or changes a table reservation through clsFunc according to reservationAction,
        /// and returns its DataSet. On error the empty DataSet built at the start is returned.
        /// </summary>
        [WebMethod]
        public DataSet manageReservation(string orderNum, string tableNum, string reservationTime, string reservationDate, string reservationName, string reservationAddress, string reservationPhone, string reservationNotes, string reservationOwner, string reservationMail, string reservationAction) {

            DataSet ds = new DataSet();

            clsFunc fn = new clsFunc();
            clsConti fnc = new clsConti();
            clsControlli fncContr = new clsControlli();

            try
            {

                string output = string.Empty;
                string timestampCreate = string.Empty;
                string timestampUpdate = string.Empty;

                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());

                ds = fn.manageReservation(orderNum, tableNum, reservationTime, reservationDate, reservationName, reservationAddress, reservationPhone, reservationNotes, reservationOwner, reservationMail, reservationAction);
                fn.logger(2, "-".PadRight(100, '-'));

                return ds;

            }
            catch (Exception ex)
            {

                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);
                fn.logger(1, "-".PadRight(100, '-'));
                
                return ds;

            }

        }

        /// <summary>
        /// Closes a bill through clsConti.chiusuraConto and returns its "code|text" result. A blank
        /// till code becomes "APP", and a disabled software status refuses the closing with
        /// "1|Software non Attivo!". A status first field that is neither "0" nor "1" returns an
        /// empty string.
        /// </summary>
        [WebMethod]
        public string chiudiConto(string numConto, string numTavolo, string importoTotale, string codiceOperatore, string descTipoConto, string idTipoConto, string societaCli, string nomeCli, string cognomeCli, string viaCli, string cittaCli, string capCli, string pivaCli, string cfCli, string telCli , string codiceCassaIn , int percScontoIn ,decimal valScontoPercIn ,decimal valArrotondamentoIn ,decimal totaleInizialeIn, string metodoPgamento = null) {

            string output = string.Empty;
            clsFunc fn = new clsFunc();
            clsConti fnc = new clsConti();
            clsControlli fncContr = new clsControlli();
            
            
            try
            {

                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());
                fn.logger(2, "Chiusura Conto - Parametri in input: " + numConto + " - " + numTavolo + " - " + importoTotale + " - " + codiceOperatore + " - " + descTipoConto + " - " + idTipoConto + " - " + societaCli + " - " + nomeCli + " - " + cognomeCli + " - " + viaCli + " - " + cittaCli + " - " + capCli + " - " + pivaCli + " - " + cfCli + " - " + telCli + " -" + codiceCassaIn);

                if (codiceCassaIn.Trim() == string.Empty) {
                    fn.logger(3, "Codice Cassa Input received Blank and replaced in APP");
                    codiceCassaIn = "APP";
                }
                
                string ctrlAbilitazioneSw = fncContr.getSoftwareStatus();

                if (ctrlAbilitazioneSw.Split('|')[0].ToString() == "0")
                {
                    fn.logger(1, "Software non attivo!");
                    output = "1|Software non Attivo!";
                }
                else if(ctrlAbilitazioneSw.Split('|')[0].ToString() == "1"){

                    output = fnc.chiusuraConto(numConto, numTavolo, importoTotale, codiceOperatore, descTipoConto, idTipoConto.Trim(), societaCli, nomeCli, cognomeCli, viaCli, cittaCli, capCli, pivaCli, cfCli, telCli, codiceCassaIn, percScontoIn, valScontoPercIn, valArrotondamentoIn, totaleInizialeIn,metodoPgamento);

                }
                fn.logger(2, "-".PadRight(100, '-'));
                return output;

            }
            catch (Exception ex)
            {

                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);

                output = "1|" + ex.Message;
                fn.logger(1, "-".PadRight(100, '-'));
                return output;


            }

        }

       
        /// <summary>
        /// Same bill closing as chiudiConto, but returns a closedBillDetails whose header echoes
        /// the bill. The "code|text" answer of chiusuraConto is split into ERROR_CODE and
        /// ERROR_DESCRIPTION.
        /// </summary>
        [WebMethod]
        public closedBillDetails chiudiConto_v2(string numConto, string numTavolo, string importoTotale, string codiceOperatore, string descTipoConto, string idTipoConto, string societaCli, string nomeCli, string cognomeCli, string viaCli, string cittaCli, string capCli, string pivaCli, string cfCli, string telCli , string codiceCassaIn , int percScontoIn ,decimal valScontoPercIn ,decimal valArrotondamentoIn ,decimal totaleInizialeIn, string metodoPagamento) {

            closedBillDetails output = new closedBillDetails();
            clsFunc fn = new clsFunc();
            clsConti fnc = new clsConti();
            clsControlli fncContr = new clsControlli();

            try
            {
                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());
                fn.logger(2, "Chiusura Conto - Parametri in input: " + numConto + " - " + numTavolo + " - " + importoTotale + " - " + codiceOperatore + " - " + descTipoConto + " - " + idTipoConto + " - " + societaCli + " - " + nomeCli + " - " + cognomeCli + " - " + viaCli + " - " + cittaCli + " - " + capCli + " - " + pivaCli + " - " + cfCli + " - " + telCli + " -" + codiceCassaIn);

                if (codiceCassaIn.Trim() == string.Empty) {
                    fn.logger(3, "Codice Cassa Input received Blank and replaced in APP");
                    codiceCassaIn = "APP";
                }

                // importoTotale is parsed with the server's culture; text that does not parse
                // throws and the catch returns code 1 with the stack trace.
                output.header = new billHeader { NUMEROCONTO = numConto, nTavolo = numTavolo, importo = decimal.Parse(importoTotale), tipo = descTipoConto };
                string ctrlAbilitazioneSw = fncContr.getSoftwareStatus();

                if (ctrlAbilitazioneSw.Split('|')[0].ToString() == "0")
                {
                    fn.logger(1, "Software non attivo!");
                    output.executionStatus.ERROR_CODE = 1;
                    output.executionStatus.ERROR_DESCRIPTION = "Software non attivo";
                }
                else if(ctrlAbilitazioneSw.Split('|')[0].ToString() == "1"){
                    
                    string out0 = fnc.chiusuraConto(numConto, numTavolo, importoTotale, codiceOperatore, descTipoConto, idTipoConto.Trim(), societaCli, nomeCli, cognomeCli, viaCli, cittaCli, capCli, pivaCli, cfCli, telCli, codiceCassaIn, percScontoIn, valScontoPercIn, valArrotondamentoIn, totaleInizialeIn, metodoPagamento);
                    // Example: "0|Conto chiuso" gives ERROR_CODE 0 and that description; an answer
                    // without "|" throws on index 1 and ends in the catch.
                    output.executionStatus.ERROR_CODE = int.Parse(out0.Split('|')[0].ToString());
                    output.executionStatus.ERROR_DESCRIPTION = out0.Split('|')[1].ToString();


                }

                fn.logger(3, JsonConvert.SerializeObject(output));

                fn.logger(2, "-".PadRight(100, '-'));
                return output;

            }
            catch (Exception ex)
            {

                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);

                output.executionStatus.ERROR_CODE = 1;
                output.executionStatus.ERROR_DESCRIPTION = ex.StackTrace;

                fn.logger(1, "-".PadRight(100, '-'));

                return output;


            }

        }
               
        /// <summary>
        /// Bill closing that takes structured bill and customer objects. A blank till code becomes
        /// "APP". A disabled software status or a negative Result from clsConti is thrown, so every
        /// failure returns ERROR_CODE -1 with the stack trace; success sets code 0 and "Ok".
        /// </summary>
        [WebMethod]
        public closedBillDetails chiudiConto_v3(billDetails billDetails, customer customer, string paymentMethodId) {

            closedBillDetails output = new closedBillDetails();
            clsFunc fn = new clsFunc();
            clsConti fnc = new clsConti();
            clsControlli fncContr = new clsControlli();

            try
            {
                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());
                fn.logger(2, "Chiusura Conto v3 " + billDetails.CODCONTO);
                fn.logger(3, "Details\nBill: " + JsonConvert.SerializeObject(billDetails, Formatting.Indented) + " \nCustomer: " + JsonConvert.SerializeObject(customer, Formatting.Indented));

                // Only an empty string is replaced here; a null till code is passed on as it is.
                if (billDetails.header.codCassa == string.Empty) {
                    fn.logger(3, "Codice Cassa Input received Blank and replaced in APP");
                    billDetails.header.codCassa = "APP";
                }

                output.header = new billHeader { NUMEROCONTO = billDetails.CODCONTO, nTavolo = billDetails.header.nTavolo, importo = billDetails.header.importo, tipo = billDetails.header.tipo };
                string ctrlAbilitazioneSw = fncContr.getSoftwareStatus();

                if (ctrlAbilitazioneSw.Split('|')[0].ToString() == "0")
                {
                    fn.logger(1, "Software non attivo!");
                    throw new Exception("Software non attivo");
                }
                else if (ctrlAbilitazioneSw.Split('|')[0].ToString() == "1"){

                    Result result0 = fnc.chiusuraConto_v3(billDetails, customer, paymentMethodId);
                    if (result0.Code < 0) {
                        throw new Exception(result0.Description);
                    }

                }
                fn.logger(3, JsonConvert.SerializeObject(output));
                fn.logger(2, "-".PadRight(100, '-'));

                output.executionStatus.ERROR_CODE = 0;
                output.executionStatus.ERROR_DESCRIPTION = "Ok";

                return output;

            }
            catch (Exception ex)
            {

                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);

                output.executionStatus.ERROR_CODE = -1;
                output.executionStatus.ERROR_DESCRIPTION = ex.StackTrace;

                fn.logger(1, "-".PadRight(100, '-'));

                return output;


            }

        }

        /// <summary>
        /// Stores the date, number and count of the last downloaded order through clsFunc after the
        /// orders key check; the reply repeats the date in its description.
        /// </summary>
        [WebMethod]
        public Result SetLastDownloadOrderDate(string lastOrderDate, string lastOrderNumer,int orderCount, string apiKey) {

            clsFunc fn = new clsFunc();
            try
            {

                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());
                
                fn.logger(3, "SetLastDownloadOrderDate");

                if (apiKey != "YOUR_ORDERS_API_KEY")
                {
                    throw new Exception("Incorrect API Key");
                }


                fn.SetLastDownloadOrderDate(lastOrderDate, lastOrderNumer, orderCount);
                fn.logger(3, "-".PadRight(100, '-'));

                return new Result { Code=0, Description="Update last order date with "+lastOrderDate };

            }
            catch (Exception ex)
            {
                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);
                fn.logger(1, "-".PadRight(100, '-'));

                return new Result { Code=-1, Description=ex.Message};

            }

        }

        /// <summary>
        /// Returns the last download state as text from clsFunc. On error it returns a string of
        /// quoted key and value pairs with ResultCode -1 and empty date, number and count fields.
        /// </summary>
        [WebMethod]
        public string GetLastDownloadOrderDate(string apiKey)
        {
            clsFunc fn = new clsFunc();
            try
            {

                fn.logger(3, "Invoking from: " + Context.Request.UserHostAddress.ToString());
                fn.logger(3, "GetLastDownloadOrderDate");

                if (apiKey != "YOUR_ORDERS_API_KEY")
                {
                    throw new Exception("Incorrect API Key");
                }

                string output = fn.GetLastDownloadOrderDate();
                fn.logger(3, output);
                fn.logger(3, "-".PadRight(100, '-'));

                return output;

            }
            catch (Exception ex)
            {
                fn.logger(1, ex.Message);
                fn.logger(3, ex.StackTrace);
                fn.logger(1, "-".PadRight(100, '-'));

                return "\"ResultCode\":-1,\"ResultDescription\":\""+ex.Message+"\",\"LastCheckOrderDate\":\"\",\"LastOrderNum\":\"\",\"OrderCount\":\"\"";

            }
        }

        /// <summary>
        /// OleDb ignores parameter names and binds "?" placeholders by position, so values must be
        /// passed in placeholder order. Null becomes an empty string so that every slot is bound as
        /// text.
        /// </summary>
        private static void AddTextParameters(OleDbCommand cmd, params string[] values)
        {
            foreach (string v in values)
            {
                cmd.Parameters.AddWithValue("?", v ?? string.Empty);
            }
        }
        #endregion

    }
}
