/*
 * Adds a customer lookup to the partial clsFunc class. It builds one SQL query that joins the
 * customer table with the loyalty-points, customer-convention link and convention tables, and runs
 * it through petaDb. It then copies the single dynamic row into a customerDetails object with
 * nested customer, points and convention parts. Errors are not thrown to the caller; they are
 * reported through the status field instead.
 */
using System;
using System.Linq;
using System.Data.OleDb;
using System.Net.Mail;
using garlalinClassLib;

namespace zalbeVo
{
  public partial class clsFunc
  {
    #region salesPoint
      /// <summary>
      /// Looks up one customer that is not blocked, by loyalty card when codCard is non-blank,
      /// otherwise by customer code. The result always carries a status: 0 when found, 1 when not
      /// found, -1 on any error. codCard must not be null, since Trim is called on it.
      /// </summary>
      public customerDetails getCustomerDetails(string codCli, string codCard)
      {
          // Created before the try block so that the not-found branch and the catch block both
          // have an instance to write the status into.
          customerDetails customerDetails = new customerDetails();
          try
          {
              // The value is typed as object so that either code can be passed to the query as the
              // parameter @0.
              var codCondition = "a.codCli";
              object codValue = codCli;

              // A card made only of spaces counts as blank, so "   " falls back to the
              // customer-code lookup. The untrimmed codCard is what gets passed as the query
              // value.
              if (codCard.Trim() != string.Empty)
              {
                  codCondition = "a.CODCARD";
                  codValue = codCard;
              }

              // Only the column name is concatenated, and it comes from one of two fixed literals;
              // the value goes in as parameter @0. The LEFT JOINs still return a customer that has
              // no points or convention row, with those columns null. VAL converts the text codes
              // to numbers so they match a.CODCLI. NOT LIKE without wildcards acts as "not equal
              // to 'BLOCCATO'".
              var query = @"select a.ID as idCustomer,a.codcli as codCli,a.nome,a.cognome,a.societa,a.piva,a.cfisc,a.tel,a.mail,a.fax,valore,a.fido,a.iva,a.sconto,a.citta,a.via,a.cap,a.stato,a.dataAttivazione,a.statoCliente,a.tipologia,a.dataNascita,
	a.infoAvvisi,a.saldo,a.codCard,a.cod_cli_fatt as codCliFatt,a.prov,b.CODCLI as codCliPunti,b.ID_CLIENTE as idClientePunti,b.punti,b.VALORE_TOTALE as valoreTotale,b.VALORE_PUNTI as valorePunti,b.LAST_CHARGE as lastCharge,b.LAST_DISCHARGE as lastDischarge,
	c.COD_CLI as codCliConvenzione,d.COD_CONVENZIONE as codConvenzione ,d.NOME as nomeConvenzione ,d.LISTINO as listinoConvenzione,d.IMPORTO_DAY as importoDay,d.TIPOLOGIA as tipologiaConvenzione, a.FE_FORMAT as FormatoFE, a.FE_METHOD as MetodoFE
FROM (((TABCLIENTI a 
	LEFT JOIN TAB_PUNTI_CLI b ON a.CODCLI = VAL(b.CODCLI) AND a.ID = VAL(b.ID_CLIENTE) )
	LEFT JOIN TAB_CLI_CONV c ON val(c.COD_CLI) = a.CODCLI )
	LEFT JOIN TAB_CONVENZIONI d on c.COD_CONV = d.COD_CONVENZIONE )
WHERE 1=1 
AND a.STATOCLIENTE NOT LIKE 'BLOCCATO' 
AND " + codCondition + " = @0";

              // Returns null when no row matches. If the joins produce several rows for one
              // customer, only the first is used. Columns are read by their aliases, so a misspelt
              // alias fails at run time and ends in the catch block.
              dynamic custFind = petaDb.FirstOrDefault<dynamic>(query, codValue);
              if (custFind != null)
              {
                  // A missing points row makes these dates null, so they default to
                  // DateTime.MinValue rather than putting null into the date fields.
                  var lastCharge = DateTime.MinValue;
                  if (custFind.lastCharge != null)
                      lastCharge = custFind.lastCharge;

                  var lastDischarge = DateTime.MinValue;
                  if (custFind.lastDischarge != null)
                      lastDischarge = custFind.lastDischarge;

                  // Replaces the earlier empty instance only if every read below succeeds. If any
                  // read throws, the catch block reports on the original empty object.
                  customerDetails = new customerDetails()
                  {
                      customer = new customer()
                      {
                          idCustomer = custFind.idCustomer,
                          codCli = custFind.codCli,
                          nome = custFind.nome,
                          cognome = custFind.cognome,
                          societa = custFind.societa,
                          piva = custFind.piva,
                          cfisc = custFind.cfisc,
                          tel = custFind.tel,
                          mail = custFind.mail,
                          fax = custFind.fax,
                          valore = custFind.valore,
                          fido = custFind.fido,
                          iva = custFind.iva,
                          sconto = custFind.sconto,
                          citta = custFind.citta,
                          via = custFind.via,
                          cap = custFind.cap,
                          stato = custFind.stato,
                          dataAttivazione = custFind.dataAttivazione,
                          statoCliente = custFind.statoCliente,
                          tipologia = custFind.tipologia,
                          dataNascita = custFind.dataNascita,
                          infoAvvisi = custFind.infoAvvisi,
                          saldo = custFind.saldo,
                          codCard = custFind.codCard,
                          codCliFatt = custFind.codCliFatt,
                          prov = custFind.prov,
                          FormatoFE = custFind.FormatoFE,
                          MetodoFE = custFind.MetodoFE,
                      },
                      points = new customerPoints()
                      {
                          codCliPunti = custFind.codCliPunti,
                          idClientePunti = custFind.idClientePunti,
                          punti = custFind.punti,
                          valoreTotale = custFind.valoreTotale,
                          valorePunti = custFind.valorePunti,
                          lastCharge = lastCharge,
                          lastDischarge = lastDischarge
                      },
                      convention = new customerConventions()
                      {
                          
                          codCliConvenzione = custFind.codCliConvenzione,
                          codConvenzione = custFind.codConvenzione,
                          nomeConvenzione = custFind.nomeConvenzione,
                          listinoConvenzione = custFind.listinoConvenzione,
                          importoDay = custFind.importoDay,
                          tipologiaConvenzione = custFind.tipologiaConvenzione
                      }
                  };

                  // The status is set after the replacement, so it is stored on the instance that
                  // is returned.
                  customerDetails.status.ERROR_CODE = 0;
                  customerDetails.status.ERROR_DESCRIPTION = "Customer Found";
              }
              else
              {
                  customerDetails.status.ERROR_CODE = 1;
                  customerDetails.status.ERROR_DESCRIPTION = "Customer Not Found";
              }
          }
          catch (Exception ex)
          {
              // Any failure, whether from the database or from dynamic binding, is reported here
              // with the exception text, and the customer data stays empty.
              customerDetails.status.ERROR_CODE = -1;
              customerDetails.status.ERROR_DESCRIPTION = ex.Message;
          }

          return customerDetails;
      }
    #endregion
  }
}
