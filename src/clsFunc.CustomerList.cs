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
			// Every outcome comes back as a list: matching customers with code 0, one entry with
			// code 1 when the fetch yields null, or one entry with code -1 carrying the exception
			// message. Callers must check status rather than list length.
			try
			{
				// The joins compare numeric client columns with VAL() of the points and convention
				// codes, so a text code that does not parse as a number never matches. The three
				// LEFT JOINs keep customers with no points or convention row, leaving those
				// columns null. Blocked customers are excluded by the STATOCLIENTE filter.
				string sql = "select a.ID as idCustomer,a.codcli as codCli,a.nome,a.cognome,a.societa,a.piva,a.cfisc,a.tel,a.mail,a.fax,valore,a.fido,a.iva,a.sconto,a.citta,a.via,a.cap,a.stato,a.dataAttivazione,a.statoCliente,a.tipologia,a.dataNascita,\r\n\ta.infoAvvisi,a.saldo,a.codCard,a.cod_cli_fatt as codCliFatt,a.prov,b.CODCLI as codCliPunti,b.ID_CLIENTE as idClientePunti,b.punti,b.VALORE_TOTALE as valoreTotale,b.VALORE_PUNTI as valorePunti,b.LAST_CHARGE as lastCharge,b.LAST_DISCHARGE as lastDischarge,\r\n\tc.COD_CLI as codCliConvenzione,d.COD_CONVENZIONE as codConvenzione ,d.NOME as nomeConvenzione ,d.LISTINO as listinoConvenzione,d.IMPORTO_DAY as importoDay,d.TIPOLOGIA as tipologiaConvenzione, a.FE_FORMAT as FormatoFE, a.FE_METHOD as MetodoFE\r\nFROM (((TABCLIENTI a \r\n\tLEFT JOIN TAB_PUNTI_CLI b ON a.CODCLI = VAL(b.CODCLI) AND a.ID = VAL(b.ID_CLIENTE) )\r\n\tLEFT JOIN TAB_CLI_CONV c ON val(c.COD_CLI) = a.CODCLI )\r\n\tLEFT JOIN TAB_CONVENZIONI d on c.COD_CONV = d.COD_CONVENZIONE )\r\nWHERE 1=1 \r\nAND a.STATOCLIENTE NOT LIKE 'BLOCCATO'";
				List<customerDetails> customerDetails = new List<customerDetails>();
				customerDetails customerDetails2 = new customerDetails();
				// An empty result is not null, so no customers returns an empty list with no
				// status entry rather than the code 1 entry.
				List<dynamic> list = petaDb.Fetch<dynamic>(sql, new object[0]);
				if (list != null)
				{
					foreach (dynamic data2 in list)
					{
						customerDetails2 = new customerDetails();
						// A missing last charge or discharge date from the left join becomes
						// DateTime.MinValue, because the fields are DateTime and a null could not
						// be assigned to them.
						DateTime lastCharge = DateTime.MinValue;
						if (data2.lastCharge != null)
						{
							lastCharge = data2.lastCharge;
						}
						DateTime lastDischarge = DateTime.MinValue;
						if (data2.lastDischarge != null)
						{
							lastDischarge = data2.lastDischarge;
						}
						// All the customer, customer2… and customerPoints2… locals alias the same
						// object, so each assignment fills one shared instance.
						customerDetails customerDetails3 = new customerDetails();
						customerDetails customerDetails4 = customerDetails3;
						customer customer = new customer();
						customer customer2 = customer;
						// Each field is assigned straight from the dynamic row, so a null in a
						// column bound to a value-type property would throw at runtime and turn
						// the whole call into a single -1 error entry.
						customer2.idCustomer = data2.idCustomer;
						customer customer3 = customer;
						customer3.codCli = data2.codCli;
						customer customer4 = customer;
						customer4.nome = data2.nome;
						customer customer5 = customer;
						customer5.cognome = data2.cognome;
						customer customer6 = customer;
						customer6.societa = data2.societa;
						customer customer7 = customer;
						customer7.piva = data2.piva;
						customer customer8 = customer;
						customer8.cfisc = data2.cfisc;
						customer customer9 = customer;
						customer9.tel = data2.tel;
						customer customer10 = customer;
						customer10.mail = data2.mail;
						customer customer11 = customer;
						customer11.fax = data2.fax;
						customer customer12 = customer;
						customer12.valore = data2.valore;
						customer customer13 = customer;
						customer13.fido = data2.fido;
						customer customer14 = customer;
						customer14.iva = data2.iva;
						customer customer15 = customer;
						customer15.sconto = data2.sconto;
						customer customer16 = customer;
						customer16.citta = data2.citta;
						customer customer17 = customer;
						customer17.via = data2.via;
						customer customer18 = customer;
						customer18.cap = data2.cap;
						customer customer19 = customer;
						customer19.stato = data2.stato;
						customer customer20 = customer;
						customer20.dataAttivazione = data2.dataAttivazione;
						customer customer21 = customer;
						customer21.statoCliente = data2.statoCliente;
						customer customer22 = customer;
						customer22.tipologia = data2.tipologia;
						customer customer23 = customer;
						customer23.dataNascita = data2.dataNascita;
						customer customer24 = customer;
						customer24.infoAvvisi = data2.infoAvvisi;
						customer customer25 = customer;
						customer25.saldo = data2.saldo;
						customer customer26 = customer;
						customer26.codCard = data2.codCard;
						customer customer27 = customer;
						customer27.codCliFatt = data2.codCliFatt;
						customer customer28 = customer;
						customer28.prov = data2.prov;
						customer customer29 = customer;
						customer29.FormatoFE = data2.FormatoFE;
						customer customer30 = customer;
						customer30.MetodoFE = data2.MetodoFE;
						customerDetails4.customer = customer;
						customerDetails customerDetails5 = customerDetails3;
						customerDetails customerDetails6 = customerDetails5;
						customerPoints customerPoints = new customerPoints();
						customerPoints customerPoints2 = customerPoints;
						customerPoints2.codCliPunti = data2.codCliPunti;
						customerPoints customerPoints3 = customerPoints;
						customerPoints3.idClientePunti = data2.idClientePunti;
						customerPoints customerPoints4 = customerPoints;
						customerPoints4.punti = data2.punti;
						customerPoints customerPoints5 = customerPoints;
						customerPoints5.valoreTotale = data2.valoreTotale;
						customerPoints customerPoints6 = customerPoints;
						customerPoints6.valorePunti = data2.valorePunti;
						// These take the defaulted dates rather than the raw row values, so a
						// customer without a points row still gets MinValue.
						customerPoints.lastCharge = lastCharge;
						customerPoints.lastDischarge = lastDischarge;
						customerDetails6.points = customerPoints;
						customerDetails customerDetails7 = customerDetails5;
						customerDetails customerDetails8 = customerDetails7;
						customerConventions customerConventions = new customerConventions();
						customerConventions customerConventions2 = customerConventions;
						customerConventions2.codCliConvenzione = data2.codCliConvenzione;
						customerConventions customerConventions3 = customerConventions;
						customerConventions3.codConvenzione = data2.codConvenzione;
						customerConventions customerConventions4 = customerConventions;
						customerConventions4.nomeConvenzione = data2.nomeConvenzione;
						customerConventions customerConventions5 = customerConventions;
						customerConventions5.listinoConvenzione = data2.listinoConvenzione;
						customerConventions customerConventions6 = customerConventions;
						customerConventions6.importoDay = data2.importoDay;
						customerConventions customerConventions7 = customerConventions;
						customerConventions7.tipologiaConvenzione = data2.tipologiaConvenzione;
						customerDetails8.convention = customerConventions;
						// customerDetails7 is the instance built for this row, so each entry added
						// to the list is a distinct object.
						customerDetails2 = customerDetails7;
						// This assumes the constructor creates status; a null status would throw
						// here and be reported as an error entry.
						customerDetails2.status.ERROR_CODE = 0;
						customerDetails2.status.ERROR_DESCRIPTION = "Customer Found";
						customerDetails.Add(customerDetails2);
					}
					return customerDetails;
				}
				customerDetails2.status.ERROR_CODE = 1;
				customerDetails2.status.ERROR_DESCRIPTION = "Customer Not Found";
				customerDetails.Add(customerDetails2);
				return customerDetails;
			}
			catch (Exception ex)
			{
				// The partial list is discarded, so one bad row causes no customers to be returned
				// at all.
				List<customerDetails> list2 = new List<customerDetails>();
				customerDetails customerDetails9 = new customerDetails();
				customerDetails9.status.ERROR_CODE = -1;
				customerDetails9.status.ERROR_DESCRIPTION = ex.Message;
				list2.Add(customerDetails9);
				return list2;
			}
		}
	}
}
