/*
 * Obtains an RFC 3161 time stamp for a document's digest from a configured TSA over HTTP, and can
 * save the encoded reply to a file. DoSignatureToTSR hashes the data with the server's chosen
 * algorithm and builds a request that asks for the TSA certificate and may carry a policy and a
 * random nonce. It posts the request, then checks the status header, the response status and
 * whether the reply matches the request. DoSignatureToFile registers output and signature paths on
 * the data's IOStreams, marks the file PROCESSING, calls DoSignatureToTSR, then writes the reply
 * and sets a FINISHED or ERROR status. Failures become FAIL results instead of exceptions, except
 * a non-stream input to DoSignatureToFile.
 */
using System;
using System.IO;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Cms;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities;
using Org.BouncyCastle.X509.Extension;
using Org.BouncyCastle.Asn1.X509.Qualified;
using Org.BouncyCastle.Asn1.Cms.Ecc;
using Org.BouncyCastle.Utilities.Collections;
using Org.Melrotor.MisaTo.API_Firma;
using Org.Melrotor.MisaTo.NortaRio;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.Asn1.Icao;

namespace Org.Melrotor.MisaTo.API_Firma.Crypto
{
    public class TimeStampEngine
    {
        /// <summary>
        /// Hex form of the digest stamped by the last DoSignatureToTSR call that succeeded; a
        /// failed call leaves the previous value in place.
        /// </summary>
        public string lastHashCrypted;

        /// <summary>
        /// Obtains a TimeStampResponse from the configured TSA server for the data.
        /// </summary>
        public TimeStampResponse DoSignatureToTSR(SignConfig sign, DataToSign data, out ResultDetailed result)
        {
            try
            {
                string url = sign.timeStampConfig.server.Url;
                TSAServerData server = sign.timeStampConfig.server;
                // An empty URL raises a SignException with no custom text, which the handler below
                // logs and turns into a FAIL result.
                if (NortaRio.Utils.isEmpty(url))
                {
                    throw new SignException();
                }

                // The hash algorithm comes from the TSA server's signAlgorithm name in the time
                // stamp config.
                DigestAlgorithm dAlg = DigestAlgorithm.FromName(sign.timeStampConfig.server.signAlgorithm);

                // Obtenemos el Digest del fichero de datos a firmar
                Digest digest = SignatureEngine.GetDigestFromData(sign, data, dAlg);

                TimeStampRequestGenerator reqgen = new TimeStampRequestGenerator();
                // Asks the TSA to include its certificate in the reply.
                reqgen.SetCertReq(true);
                if (!NortaRio.Utils.isEmpty(server.PolicyId))
                    reqgen.SetReqPolicy(server.PolicyId);
                BigInteger nonce = null;
                if (server.IncludeNonce)
                {
                    SecureRandom rnd = new SecureRandom();
                    byte[] array = new byte[8]; // nonce of 64 bits       
                    rnd.NextBytes(array, 0, array.Length);
                    // Sign 1 makes the 8 random bytes a non-negative number, so the nonce lies
                    // between 0 and 2^64−1; Validate later checks that the reply echoes it.
                    nonce = new BigInteger(1, array);
                }

                // request de tsa
                TimeStampRequest request = reqgen.Generate(digest.digestAlg.id.Id, digest.getHash(), nonce);

                int statuscode = 0;
                ConnectionData connectionData = new ConnectionData();
                Connection HTTPConnection = new Connection();
                if (server.Preemptive)
                    HTTPConnection.preemptive_authentication = true;
                // DoPost fills statuscode and connectionData, and the response headers are read
                // from connectionData next.
                byte[] respuesta = HTTPConnection.DoPost(url, request.GetEncoded(), "application/timestamp-query", "application/timestamp-reply", server.Usuario, server.Password, ref statuscode, ref connectionData);
                if (connectionData.HeadersResponse.ContainsKey("X-TSA-ServerStatus"))
                {
                    // A failed parse sets statuscode to 0, so the check passes. Bit 0x20 marks an
                    // ended service: a header of 48 gives 48 & 32 = 32 and aborts, while 16 gives
                    // 0 and continues.
                    int.TryParse(connectionData.HeadersResponse["X-TSA-ServerStatus"], out statuscode);
                    if ((statuscode & 32) != 0)
                    { // stCalledForEnd = 0x20          
                        throw new SignException(Lang.getString("Finalized service. Use another TSA server."));
                    }
                }

                // Inspección de la respuesta     
                TimeStampResponse response = new TimeStampResponse(respuesta);
                // PKI status 0 (granted) and 1 (granted with modifications) are accepted; any
                // higher value is returned as FAIL with the TSA's status text.
                if (null == response || response.Status > 1)
                {
                    result = new ResultDetailed(ResultDetailed.Result.FAIL, Lang.getString("TSA info: ") + response.GetStatusString());
                    return null;
                }
                try
                {
                    // Validación de la respuesta con respecto a la solicitud.
                    response.Validate(request);
                }
                catch (TspValidationException exp)
                {
                    // A reply that doesn't match the request, such as a different message imprint
                    // or nonce, becomes a FAIL with the validation message instead of an
                    // exception.
                    result = new ResultDetailed(ResultDetailed.Result.FAIL, exp.Message);
                    return null;
                }

                this.lastHashCrypted = NortaRio.Utils.ToHex(digest.getHash());
                result = ResultDetailed.Result.OK;
                return response; // este es el TimeStampResponse
            }
            catch (PathTooLongException exp)
            {
                // Each handler logs through sign.LogReg and falls through to return null with a
                // FAIL result; the SignException handler keeps the exception's own text.
                sign.LogReg.Log(exp);
                result = new ResultDetailed(ResultDetailed.Result.FAIL, Lang.getString("Output file name is too long. It can't be opened."));
            }
            catch (SignException ex)
            {
                sign.LogReg.Log(ex);
                result = new ResultDetailed(ResultDetailed.Result.FAIL, ex.Message);
            }
            catch (Exception ex)
            {
                sign.LogReg.Log(ex);
                result = new ResultDetailed(ResultDetailed.Result.FAIL, Lang.getString("Can't obtain TimeStamp"));
            }
            return null;

        }

        /// <summary>
        /// Realiza un sellado de tiempo obteniendo el resultado en fichero físico. Permite ficheros grandes
        /// </summary>
        public ResultDetailed DoSignatureToFile(SignConfig sign, DataToSign data)
        {
            // Only stream-backed data is accepted; this throw sits outside the try, so it reaches
            // the caller instead of becoming a FAIL result.
            if (!data.IsStream())
            {
                throw new Exception("DoSignatureToFile requiere DataToSign por Stream");
            }

            ResultDetailed rd;
            try
            {
                IOStreams ios = data.outStreams;
                // Adquisicion del fichero de salida de la firma
                string fileNameOut = sign.genericConfig.modoDeSalida.getPathSalida(data.FileName, sign);
                // A null path from the output mode is reported as a file access problem through
                // the IOException handler.
                if (fileNameOut == null)
                {
                    throw new IOException(Lang.getString("Problem on file access"));
                }
                // The keys "outfile" and "signfile" are the names that the later Close and Open
                // calls use.
                ios.Add("outfile", fileNameOut);

                string fileNameSign = sign.genericConfig.modoDeSalida.getPathFirma(data.FileName, sign);
                if (fileNameSign == null)
                {
                    throw new IOException(Lang.getString("Problem on file access"));
                }
                ios.Add("signfile", fileNameSign);

                sign.change_status(data.FileName, status.PROCESSING);

                // Obtenemos el sello de tiempo
                TimeStampResponse tsResponse = DoSignatureToTSR(sign, data, out rd);
                // outfile is closed whatever the stamp result, before anything is written to the
                // signature file.
                ios.Close("outfile");
                if (rd == ResultDetailed.Result.OK)
                {
                    // FileMode.Create overwrites any existing signature file; the bytes written
                    // are the whole encoded time stamp response.
                    Stream fs = ios.Open("signfile", FileMode.Create);
                    byte[] encoded = tsResponse.GetEncoded();
                    fs.Write(encoded, 0, encoded.Length);
                    fs.Close();
                    sign.change_status(data.FileName, status.FINISHED);
                    ios.CloseAll();
                }
                else
                {
                    // rd.info carries the TSA or validation message into the status notification.
                    sign.change_status(data.FileName, status.ERROR, rd.info);
                }
            }
            catch (PathTooLongException)
            {
                // PathTooLongException derives from IOException, so it must be caught first to
                // keep its more specific message.
                sign.change_status(data.FileName, status.ERROR, Lang.getString("Output file name is too long. It can't be opened."));
                rd = new ResultDetailed(ResultDetailed.Result.FAIL, Lang.getString("Output file name is too long. It can't be opened."));
            }
            catch (IOException)
            {
                sign.change_status(data.FileName, status.ERROR, Lang.getString("Problem on file access"));
                rd = new ResultDetailed(ResultDetailed.Result.FAIL, Lang.getString("Problem on file access"));
            }
            // no estamos en el método principal de la API. no se debe usar logger aqui.
            catch
            {
                sign.change_status(data.FileName, status.ERROR);
                rd = ResultDetailed.Result.FAIL;
            }
            // Runs after success and after every caught failure.
            data.outStreams.EraseAllOpen();
            return rd;
        }
    }
}
