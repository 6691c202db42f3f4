/*
 * Collects one test record through setters and attached files, sends it to the wsTestProtocol web
 * service, and turns the service's reply text into a numeric exit code. The constructor stores the
 * connection settings and splits the proxy string. The setters and AddFile fill the fields and the
 * file table. Upload or TestConnection then build a client, attach credentials and the proxy, and
 * call AddTestProtocol. A flag mask records which mandatory values were supplied, and Upload ends
 * the process if any of the six is missing.
 */
namespace Medusa
{
    using System;
    using System.Data;
    using System.Net;

    internal class MedInfo
    {
        private string p_strEquipmentNo;
        private DateTime p_datTestDate;
        private string p_strTestEquipmentNo;
        private string p_strComment;
        private string p_strStatus;
        private string p_strTestPerformedBy;
        private string p_strWorkOrderNo;
        private string p_strReturnMessage;
        private string p_strWSUrlWebRoot;
        private string p_strWSCallerID;
        private string p_strUserName;
        private string p_strPassword;
        /// <summary>
        /// Table named TestProtocol with columns strFileName and binArray; it is sent whole with
        /// each service call, AddFile appends rows and nothing here removes them.
        /// </summary>
        private DataTable p_DT_FILES;
        private string p_strProxyUrl;
        private string p_strProxyUsername;
        private string p_strProxyPassword;
        private RequiredFields requiredData;

        /// <summary>
        /// Known phrases from the service reply, all lower case to match the lowered message; the
        /// index of the first phrase found is added to MEDUSA_ERROR_1, so "missing value in test
        /// data" at index 2 gives exit code 12, and index 0 is the only one TestConnection checks.
        /// </summary>
        private string[] ReturnedErrorMessages = new string[] { "wrong username", "missing value in equipment", "missing value in test data", "p_strwscallerid", "error trying to save attached file" };

        public MedInfo(string Url, string CallerID, string UserName, string Password, string ProxyDetails)
        {
            this.p_DT_FILES = new DataTable("TestProtocol");
            this.p_DT_FILES.Columns.Add("strFileName", typeof(string));
            this.p_DT_FILES.Columns.Add("binArray", typeof(byte[]));
            // A connection value counts as supplied only when non-empty, which sets its bit in
            // requiredData; the string itself is stored either way.
            if (Url.Length > 0)
            {
                this.requiredData |= RequiredFields.UrlWebRoot;
            }
            this.p_strWSUrlWebRoot = Url;
            if (CallerID.Length > 0)
            {
                this.requiredData |= RequiredFields.CallerID;
            }
            this.p_strWSCallerID = CallerID;
            if (UserName.Length > 0)
            {
                this.requiredData |= RequiredFields.Username;
            }
            this.p_strUserName = UserName;
            if (Password.Length > 0)
            {
                this.requiredData |= RequiredFields.Password;
            }
            this.p_strPassword = Password;
            this.p_strTestEquipmentNo = "";
            this.p_strComment = "";
            this.p_strStatus = "";
            this.p_strTestPerformedBy = "";
            this.p_strWorkOrderNo = "";
            this.p_strReturnMessage = "";
            this.p_strProxyUsername = "";
            this.p_strProxyPassword = "";
            // The proxy string is pipe-separated as address|user|password; with three or more
            // parts all three are used, while with one or two parts only the address is taken and
            // the proxy credentials stay empty.
            if (ProxyDetails.Length > 0)
            {
                string[] proxyDetailsArray = ProxyDetails.Split(new char[] { '|' });
                this.p_strProxyUrl = proxyDetailsArray[0];
                if (proxyDetailsArray.Length > 2)
                {
                    this.p_strProxyUsername = proxyDetailsArray[1];
                    this.p_strProxyPassword = proxyDetailsArray[2];
                }
            }
        }

        public string EquipmentNo
        {
            set
            {
                // Any assignment marks the value as supplied, whatever its content; Program only
                // assigns non-empty text.
                this.requiredData |= RequiredFields.EquipmentNo;
                this.p_strEquipmentNo = value;
            }
        }

        public DateTime TestDate
        {
            set
            {
                this.requiredData |= RequiredFields.TestDate;
                this.p_datTestDate = value;
            }
        }

        public string TestEquipmentNo
        {
            set
            {
                this.p_strTestEquipmentNo = value;
            }
        }

        public string Comment
        {
            set
            {
                this.p_strComment = value;
            }
        }

        public string Status
        {
            set
            {
                this.p_strStatus = value;
            }
        }

        public string TestPerformedBy
        {
            set
            {
                this.p_strTestPerformedBy = value;
            }
        }

        public string WorkOrderNo
        {
            set
            {
                this.p_strWorkOrderNo = value;
            }
        }

        /// <summary>
        /// Each call adds one row, so several files can be sent, kept in call order.
        /// </summary>
        public void AddFile(string Filename, byte[] Data)
        {
            DataRow newRow = this.p_DT_FILES.NewRow();
            newRow[0] = Filename;
            newRow[1] = Data;
            this.p_DT_FILES.Rows.Add(newRow);
        }

        public int Upload()
        {
            // All six flags must be set, 1+2+4+8+0x10+0x20 = 63; without a TDATE line the mask is
            // 61 and the process ends at once with exit code 8 instead of returning.
            if (this.requiredData != (RequiredFields.EquipmentNo | RequiredFields.TestDate | RequiredFields.UrlWebRoot | RequiredFields.CallerID | RequiredFields.Username | RequiredFields.Password))
            {
                Environment.Exit((int)Program.ErrorCodes.INCOMPLETE_STATUTORY_DATA);
            }
            se.garrotix.medusa.wsTestProtocol ObjWSMedusa = new se.garrotix.medusa.wsTestProtocol();
            CredentialCache credCache = new CredentialCache();
            // This is a process-wide switch, so later requests send their body without waiting for
            // a 100-continue reply.
            ServicePointManager.Expect100Continue = false;
            // Replaces the default address that the generated client read from Settings with the
            // configured root joined to the fixed service path.
            ObjWSMedusa.Url = this.p_strWSUrlWebRoot + @"/public/webservices/interface/wsTestProtocol.asmx";
            // Credentials are registered for this exact endpoint under the Negotiate scheme with
            // an empty domain; the same user name and password also travel as call parameters.
            credCache.Add(new Uri(ObjWSMedusa.Url), "Negotiate", new NetworkCredential(this.p_strUserName, this.p_strPassword, ""));
            ObjWSMedusa.Credentials = credCache;
            this.p_strReturnMessage = "";
            if ((this.p_strProxyUrl != null) && (this.p_strProxyUrl.Length > 0))
            {
                WebProxy myProxy = new WebProxy(this.p_strProxyUrl, true);
                // The proxy login is attached only when both user and password are non-empty.
                if ((this.p_strProxyUsername.Length > 0) && (this.p_strProxyPassword.Length > 0))
                {
                    myProxy.Credentials = new NetworkCredential(this.p_strProxyUsername, this.p_strProxyPassword);
                }
                ObjWSMedusa.Proxy = myProxy;
            }
            ObjWSMedusa.AddTestProtocol(this.p_strEquipmentNo, this.p_datTestDate, this.p_strTestEquipmentNo,
                this.p_strComment, this.p_strStatus, this.p_strTestPerformedBy, this.p_strWorkOrderNo, ref this.p_strReturnMessage,
                this.p_strWSCallerID, this.p_strUserName, this.p_strPassword, this.p_DT_FILES);
            // An empty reply means success (exit 0); any text counts as an error, and text
            // matching no known phrase gives exit code 9.
            if (this.p_strReturnMessage.Length > 0)
            {
                for (int idx = 0; idx < this.ReturnedErrorMessages.Length; idx++)
                {
                    // Lowering the reply makes the match case-insensitive, and IndexOf finds the
                    // phrase anywhere inside a longer message.
                    if (this.p_strReturnMessage.ToLower().IndexOf(this.ReturnedErrorMessages[idx]) != -1)
                    {
                        return (int)Program.ErrorCodes.MEDUSA_ERROR_1 + idx;
                    }
                }
                return (int)Program.ErrorCodes.MEDUSA_UNKNOWN_ERROR;
            }
            return (int)Program.ErrorCodes.OK;
        }

        /// <summary>
        /// Checks only whether the service accepts the login: fields and caller ID are sent empty,
        /// requiredData is not checked, and the file table is empty when Program calls this, since
        /// no input file was read.
        /// </summary>
        public int TestConnection()
        {
            se.garrotix.medusa.wsTestProtocol ObjWSMedusa = new se.garrotix.medusa.wsTestProtocol();
            CredentialCache credCache = new CredentialCache();
            ServicePointManager.Expect100Continue = false;
            ObjWSMedusa.Url = this.p_strWSUrlWebRoot + @"/public/webservices/interface/wsTestProtocol.asmx";
            credCache.Add(new Uri(ObjWSMedusa.Url), "Negotiate", new NetworkCredential(this.p_strUserName, this.p_strPassword, ""));
            ObjWSMedusa.Credentials = credCache;
            this.p_strReturnMessage = "";
            if ((this.p_strProxyUrl != null) && (this.p_strProxyUrl.Length > 0))
            {
                WebProxy myProxy = new WebProxy(this.p_strProxyUrl, true);
                if ((this.p_strProxyUsername.Length > 0) && (this.p_strProxyPassword.Length > 0))
                {
                    myProxy.Credentials = new NetworkCredential(this.p_strProxyUsername, this.p_strProxyPassword);
                }
                ObjWSMedusa.Proxy = myProxy;
            }
            ObjWSMedusa.AddTestProtocol("", DateTime.Now, "", "", "", "", "", ref this.p_strReturnMessage, "",
                this.p_strUserName, this.p_strPassword, this.p_DT_FILES);
            // Only the wrong-username phrase counts as failure (exit 20); any other reply,
            // including the other known phrases, returns 21.
            if (this.p_strReturnMessage.ToLower().IndexOf(this.ReturnedErrorMessages[0]) != -1)
            {
                return (int)Program.ErrorCodes.CONNECTION_ERROR;
            }
            return (int)Program.ErrorCodes.CONNECTION_SUCCESS;
        }

        /// <summary>
        /// One bit per mandatory value, combined with |= into requiredData.
        /// </summary>
        private enum RequiredFields
        {
            EquipmentNo = 1,
            TestDate = 2,
            UrlWebRoot = 4,
            CallerID = 8,
            Username = 0x10,
            Password = 0x20,
            END = 0x40
        }
    }
}
