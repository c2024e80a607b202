/*
 * Shared status types and data carriers for licences, companies, customers, card transactions,
 * bills, tables and print orders, with no behaviour. Status, Result, executionStatus and
 * GarlalinUpdateVersionStatus carry a code and a text in the same shape. They are distinct types,
 * so one cannot be assigned to another. In clsFunc, executionStatus is the usual answer status,
 * read by its ERROR_CODE. The empty namespace declarations only make those names exist, so using
 * directives that name them compile.
 */
using System;
using System.Collections.Generic;

namespace zalbeVo.MoneyNet { }
namespace zalbeVo.Hasar { }
namespace zalbeVo.Epson { }
namespace zalbeVo.Models.APIs.Promo { }
namespace zalbeVo.Models.NTS { }

namespace zalbeVo
{
    public class Status
    {
        public int Code { get; set; }
        public string Description { get; set; }
    }

    public class Result
    {
        public int Code { get; set; }
        public string Description { get; set; }
    }

    public class executionStatus
    {
        /// <summary>
        /// 0 on success; loadCustomerList, setPunchIn and setPunchOut answer 1 on failure, while
        /// getBillDetails answers 1 for a missing bill and -1 for a caught exception.
        /// </summary>
        public int ERROR_CODE { get; set; }
        public string ERROR_DESCRIPTION { get; set; }
    }

    public class AEModel
    {
        public Result Result { get; set; }
        public AEAnagrafica anag { get; set; }
    }

    public class AEAnagrafica
    {
        public string denom { get; set; }
    }

    public class GarlalinUpdateVersion
    {
        public GarlalinUpdateVersionStatus status { get; set; }
        public string LocalWsVersion { get; set; }
        public string LocalWsPath { get; set; }
    }

    public class GarlalinUpdateVersionStatus
    {
        public int Code { get; set; }
        public string Description { get; set; }
    }

    public class WSInformation
    {
        public Result Result { get; set; } = new Result();
        public string Version { get; set; }
        public string Path { get; set; }
    }

    public class PrintOrder
    {
        public int Count { get; set; }
        public string ItemCode { get; set; }
        public string Description { get; set; }
        public string PrintCode { get; set; }
        public string PrintStatus { get; set; }
        public string PrintName { get; set; }
        public int Quantity { get; set; }
        public int VariantionCount { get; set; }
        public string IdVariation { get; set; }
        public string IdTime { get; set; }
        public string LongDescription { get; set; }
    }

    public class AvailableCustomerCode
    {
        /// <summary>
        /// One more than the highest TABCLIENTI.CODCLI, or 1 on an empty table, as
        /// GetAvailableCustomerCode computes it.
        /// </summary>
        public int CustomerCode { get; set; }
        public executionStatus Status { get; set; }
    }

    public class licenseDetails
    {
        /// <summary>
        /// getLicenseDetails sets 0 when the first '|' field of the software status is "1", and 1
        /// for any other value.
        /// </summary>
        public int STATUS_CODE { get; set; }
        public string STATUS_DESCRIPTION { get; set; }
        public string keyType { get; set; }
        /// <summary>
        /// The second field of the software status, kept as text and not parsed as a date.
        /// </summary>
        public string expiryDate { get; set; }
        /// <summary>
        /// The fourth '|' field of the hardware key string, or empty when that string has three
        /// fields or fewer.
        /// </summary>
        public string keyId { get; set; }
    }

    public class companyDetails
    {
        /// <summary>
        /// Starts non-null, so its code can be read without a null check.
        /// </summary>
        public executionStatus status { get; set; } = new executionStatus();
        public bool valid { get; set; }
        public string countryCode { get; set; }
        public string vatNumber { get; set; }
        public string name { get; set; }
        public string address { get; set; }
    }

    public class billHeader
    {
        public string NUMEROCONTO { get; set; }
        public string nTavolo { get; set; }
        public decimal importo { get; set; }
        public string tipo { get; set; }
        public string codCassa { get; set; }
        public string CODOPERATORE { get; set; }
        public string PERCSCONTO { get; set; }
        public decimal totsconto { get; set; }
        public decimal totArrotondamento { get; set; }
        public decimal totaleIniziale { get; set; }
    }

    public class billDetails
    {
        public string CODCONTO { get; set; }
        public string TIPO { get; set; }
        public billHeader header { get; set; }
    }

    public class closedBillDetails
    {
        public executionStatus executionStatus { get; set; } = new executionStatus();
        public billHeader header { get; set; }
    }

    public class customer
    {
        public int idCustomer { get; set; }
        public int codCli { get; set; }
        public string nome { get; set; }
        public string cognome { get; set; }
        public string societa { get; set; }
        public string piva { get; set; }
        public string cfisc { get; set; }
        public string tel { get; set; }
        public string mail { get; set; }
        public string fax { get; set; }
        public decimal? valore { get; set; }
        public decimal? fido { get; set; }
        public string iva { get; set; }
        public string sconto { get; set; }
        public string citta { get; set; }
        public string via { get; set; }
        public string cap { get; set; }
        public string stato { get; set; }
        public DateTime? dataAttivazione { get; set; }
        public string statoCliente { get; set; }
        public string tipologia { get; set; }
        public DateTime? dataNascita { get; set; }
        public string infoAvvisi { get; set; }
        public decimal? saldo { get; set; }
        public string codCard { get; set; }
        public string codCliFatt { get; set; }
        public string prov { get; set; }
        public string FormatoFE { get; set; }
        public string MetodoFE { get; set; }
    }

    public class customerPoints
    {
        public string codCliPunti { get; set; }
        public string idClientePunti { get; set; }
        public int? punti { get; set; }
        public decimal? valoreTotale { get; set; }
        public decimal? valorePunti { get; set; }
        /// <summary>
        /// Unlike the nullable fields above, these are plain DateTime, so an unset value reads as
        /// DateTime.MinValue, not null.
        /// </summary>
        public DateTime lastCharge { get; set; }
        public DateTime lastDischarge { get; set; }
    }

    public class customerConventions
    {
        public string codCliConvenzione { get; set; }
        public string codConvenzione { get; set; }
        public string nomeConvenzione { get; set; }
        public string listinoConvenzione { get; set; }
        public decimal? importoDay { get; set; }
        public string tipologiaConvenzione { get; set; }
    }

    public class customerDetails
    {
        public customer customer { get; set; }
        public customerPoints points { get; set; }
        public customerConventions convention { get; set; }
        public executionStatus status { get; set; } = new executionStatus();
    }

    public class customerTable
    {
        /// <summary>
        /// The key loadCustomerList matches on: an existing CODCLI is updated, and an unknown one
        /// is inserted with this code.
        /// </summary>
        public int codCli { get; set; }
        public string nome { get; set; }
        public string cognome { get; set; }
        public string societa { get; set; }
        public string piva { get; set; }
        public string cfisc { get; set; }
        public string tel { get; set; }
        public string mail { get; set; }
        public string citta { get; set; }
        public string via { get; set; }
        public string cap { get; set; }
        public string prov { get; set; }
        public string codCard { get; set; }
    }

    public class customerCardTranaction
    {
        public cardTransactionType type { get; set; }
        public cardTransactionCustomer customer { get; set; }
        public cardTransactionOperator operatorDetails { get; set; }
        /// <summary>
        /// All amounts in this class are strings; nothing here parses them, so their number format
        /// is whatever the producer wrote.
        /// </summary>
        public string totalAmount { get; set; }
        public string startTotalAmount { get; set; }
        public string endTotalAmount { get; set; }
        public string previousDebit { get; set; }
        public string postDebit { get; set; }
        public string realCharge { get; set; }
        public string diffCharge { get; set; }
        public string ticketAmount { get; set; }
        public string creditCardAmount { get; set; }
        public string debitCardAmount { get; set; }
        public string cashAmount { get; set; }
        public string cashRegisterCode { get; set; }
    }

    public class cardTransactionType
    {
        public string code { get; set; }
        public string description { get; set; }
        public string stornoAddebitoInRicarica { get; set; }
    }

    public class cardTransactionCustomer
    {
        public string code { get; set; }
        public string description { get; set; }
    }

    public class cardTransactionOperator
    {
        public string code { get; set; }
    }

    public class customerCardTransactionStatus
    {
        public customerCardTranaction cardTransaction { get; set; }
        /// <summary>
        /// Starts non-null, so the status can be read even when cardTransaction is absent.
        /// </summary>
        public executionStatus executionStatus { get; set; } = new executionStatus();
    }

    public class roomTable
    {
        public string TableNumber { get; set; }
        public string Description { get; set; }
        public decimal Amount { get; set; }
        public string Status { get; set; }
        public string BillCode { get; set; }
        public string Used { get; set; }
    }

    public class roomStatus
    {
        public executionStatus status { get; set; }
        public List<roomTable> tables { get; set; } = new List<roomTable>();
    }

    public class peopleEntityManagement
    {
        public string requestType { get; set; }
        public int requestPeopleNumber { get; set; }
        public roomTable peopleDetails { get; set; }
        /// <summary>
        /// Starts non-null, so its code can be read without a null check.
        /// </summary>
        public executionStatus status { get; set; } = new executionStatus();
    }
}
