/*
 * Loads every customer whose status is not 'BLOCCATO', together with any points record and
 * convention, and turns each joined row into a customerDetails built from customer, points and
 * convention parts. Outcome is reported inside the returned list rather than by throwing. Each
 * found row carries code 0. A null fetch result gives one entry with code 1. Any exception gives
 * one entry with code -1 and the exception message.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Drawing.Printing;
using zalbeVo.MoneyNet;
using System.Xml.Serialization;
using zalbeVo.Hasar;
using Newtonsoft.Json.Serialization;
using System.Web.Services;
using System.Web.Script.Serialization;
using zalbeVo.Epson;

namespace zalbeVo
{
	public partial class clsFunc
	{
		// Methods
		public List<customerDetails> getCustomersDetails()
		{
			try
			{
				// The LEFT JOINs keep customers who have no points or convention row; the joined
				// columns then come back null. VAL turns the text codes into numbers so they can
				// be compared with the customer's numeric keys. Nothing groups the rows, so a
				// customer linked to several conventions appears once per convention.
				string sql = "select a.ID as idCustomer,a.codcli as codCli,a.nome,a.cognome,a.societa,a.piva,a.cfisc,a.tel,a.mail,a.fax,valore,a.fido,a.iva,a.sconto,a.citta,a.via,a.cap,a.stato,a.dataAttivazione,a.statoCliente,a.tipologia,a.dataNascita,\r\n\ta.infoAvvisi,a.saldo,a.codCard,a.cod_cli_fatt as codCliFatt,a.prov,b.CODCLI as codCliPunti,b.ID_CLIENTE as idClientePunti,b.punti,b.VALORE_TOTALE as valoreTotale,b.VALORE_PUNTI as valorePunti,b.LAST_CHARGE as lastCharge,b.LAST_DISCHARGE as lastDischarge,\r\n\tc.COD_CLI as codCliConvenzione,d.COD_CONVENZIONE as codConvenzione ,d.NOME as nomeConvenzione ,d.LISTINO as listinoConvenzione,d.IMPORTO_DAY as importoDay,d.TIPOLOGIA as tipologiaConvenzione, a.FE_FORMAT as FormatoFE, a.FE_METHOD as MetodoFE\r\nFROM (((TABCLIENTI a \r\n\tLEFT JOIN TAB_PUNTI_CLI b ON a.CODCLI = VAL(b.CODCLI) AND a.ID = VAL(b.ID_CLIENTE) )\r\n\tLEFT JOIN TAB_CLI_CONV c ON val(c.COD_CLI) = a.CODCLI )\r\n\tLEFT JOIN TAB_CONVENZIONI d on c.COD_CONV = d.COD_CONVENZIONE )\r\nWHERE 1=1 \r\nAND a.STATOCLIENTE NOT LIKE 'BLOCCATO'";
				List<customerDetails> customerDetails = new List<customerDetails>();
				customerDetails details = new customerDetails();
				// Each row is dynamic, so the member names read below must match the column
				// aliases in the select exactly. A mismatch only fails at run time and ends up in
				// the catch.
				List<dynamic> list = petaDb.Fetch<dynamic>(sql);
				// An empty result still takes this branch: the loop adds nothing and an empty list
				// is returned. The "Customer Not Found" entry appears only when Fetch gives null.
				if (list != null)
				{
					foreach (dynamic row in list)
					{
						// details is made anew for each row, so each entry added to the list is a
						// distinct object.
						details = new customerDetails();
						// A customer with no points row has a null lastCharge. It is replaced with
						// DateTime.MinValue so the points object always gets a DateTime. The other
						// joined columns are passed through as they come.
						DateTime lastCharge = DateTime.MinValue;
						if (row.lastCharge != null)
						{
							lastCharge = row.lastCharge;
						}
						DateTime lastDischarge = DateTime.MinValue;
						if (row.lastDischarge != null)
						{
							lastDischarge = row.lastDischarge;
						}
						customer customer = new customer();
						customer.idCustomer = row.idCustomer;
						customer.codCli = row.codCli;
						customer.nome = row.nome;
						customer.cognome = row.cognome;
						customer.societa = row.societa;
						customer.piva = row.piva;
						customer.cfisc = row.cfisc;
						customer.tel = row.tel;
						customer.mail = row.mail;
						customer.fax = row.fax;
						customer.valore = row.valore;
						customer.fido = row.fido;
						customer.iva = row.iva;
						customer.sconto = row.sconto;
						customer.citta = row.citta;
						customer.via = row.via;
						customer.cap = row.cap;
						customer.stato = row.stato;
						customer.dataAttivazione = row.dataAttivazione;
						customer.statoCliente = row.statoCliente;
						customer.tipologia = row.tipologia;
						customer.dataNascita = row.dataNascita;
						customer.infoAvvisi = row.infoAvvisi;
						customer.saldo = row.saldo;
						customer.codCard = row.codCard;
						customer.codCliFatt = row.codCliFatt;
						customer.prov = row.prov;
						customer.FormatoFE = row.FormatoFE;
						customer.MetodoFE = row.MetodoFE;
						details.customer = customer;
						customerPoints customerPoints = new customerPoints();
						customerPoints.codCliPunti = row.codCliPunti;
						customerPoints.idClientePunti = row.idClientePunti;
						customerPoints.punti = row.punti;
						customerPoints.valoreTotale = row.valoreTotale;
						customerPoints.valorePunti = row.valorePunti;
						customerPoints.lastCharge = lastCharge;
						customerPoints.lastDischarge = lastDischarge;
						details.points = customerPoints;
						customerConventions customerConventions = new customerConventions();
						customerConventions.codCliConvenzione = row.codCliConvenzione;
						customerConventions.codConvenzione = row.codConvenzione;
						customerConventions.nomeConvenzione = row.nomeConvenzione;
						customerConventions.listinoConvenzione = row.listinoConvenzione;
						customerConventions.importoDay = row.importoDay;
						customerConventions.tipologiaConvenzione = row.tipologiaConvenzione;
						details.convention = customerConventions;
						// status is used without being assigned here, so a new customerDetails
						// must already hold one. If it did not, this line would throw and the
						// whole call would return the -1 error entry.
						details.status.ERROR_CODE = 0;
						details.status.ERROR_DESCRIPTION = "Customer Found";
						customerDetails.Add(details);
					}
					return customerDetails;
				}
				// Reached only on a null fetch. Here details is still the empty object created
				// before the loop.
				details.status.ERROR_CODE = 1;
				details.status.ERROR_DESCRIPTION = "Customer Not Found";
				customerDetails.Add(details);
				return customerDetails;
			}
			catch (Exception ex)
			{
				// A new list is built so that rows already mapped before the failure are dropped.
				// The caller gets exactly one entry.
				List<customerDetails> errorList = new List<customerDetails>();
				customerDetails errorDetails = new customerDetails();
				errorDetails.status.ERROR_CODE = -1;
				errorDetails.status.ERROR_DESCRIPTION = ex.Message;
				errorList.Add(errorDetails);
				return errorList;
			}
		}
	}
}
