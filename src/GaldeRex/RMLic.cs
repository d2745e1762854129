/*
 * Decides whether a CAD plugin may run by checking a license key against a remote licensing
 * service, and binds that key to the current machine. A machine ID is built by hashing the serial
 * number of the physical drive that holds C:. The key is read from a text file beside the plugin
 * assembly, or the user is prompted for it and it is saved there. An empty key or one starting
 * with "Trial" is replaced by a per-machine trial key, created on the server with a 14-day expiry
 * if it is not already there. The remaining days are measured against the Date header of a web
 * response, and the method returns false and deletes the key file when the key is rejected,
 * foreign to this machine or expired.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Management; //Для доступа к информации о дисках

using stigzler.support.wcLicenseManagerNet;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using HostMgd.EditorInput;
using HostMgd.ApplicationServices;

namespace GaldeRex
{
    /// <summary>
    /// Static helpers only; the license check keeps no state between calls except the process-wide
    /// ServicePointManager settings it may change.
    /// </summary>
    public class RMLic
    {

        //Хэширование строки в 16 символов верхнего регистра для кодирования ID Жесткого диска
        public static string HashString(string text)
        {
            // The digest covers the UTF-8 bytes of the text, so the same serial always gives the
            // same ID.
            var bytes = Encoding.UTF8.GetBytes(text);
            var hashstring = new System.Security.Cryptography.SHA256Managed();
            var hash = hashstring.ComputeHash(bytes);
            // Only the first 16 of the 32 digest bytes are used.
            char[] stringChars = new char[16];
            for (int i = 0; i < stringChars.Length; i++)
            {
                // Each byte is reduced modulo 36 and picks a digit or capital letter; for example
                // byte 200 gives 200 % 36 = 20, which is 'K'.
                stringChars[i] = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ"[hash[i] % "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ".Length];
            }
            var finalStringi = new string(stringChars);
            // string.Insert returns a new string, and these results are not assigned, so
            // finalStringi is still the plain 16 characters when it is returned.
            finalStringi.Insert(4, "-");
            finalStringi.Insert(9, "-");
            finalStringi.Insert(14, "-");
            return finalStringi;
        }
        //Получить ID выбранного носителя статической памяти (HDD или SSD)
        public static string GetHDDStaticSerialDiskC()
        {

            // Needs an open active document, because its editor is used to report errors; db and
            // ed are not used further here.
            var doc = HostMgd.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            var ed = doc.Editor;

            string serial = "";
            string serialfinal = "";

            try
            {
                // Walks WMI from each physical drive to its partitions and then to their logical
                // disks, so a drive letter can be matched to the physical drive's serial number.
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_DiskDrive");
                foreach (ManagementObject queryObj in searcher.Get())
                {
                    ManagementObjectCollection EnumeratorPartitions = queryObj.GetRelated("Win32_DiskPartition");
                    foreach (ManagementObject partition in EnumeratorPartitions)
                    {

                        ManagementObjectCollection EnumeratorLogicalDisk = partition.GetRelated("Win32_LogicalDisk");
                        foreach (ManagementObject logicaldisk in EnumeratorLogicalDisk)
                        {

                            string diskname = logicaldisk["Name"].ToString();
                            // The serial is read for every logical disk, but only a match on "C:"
                            // copies it into serialfinal; if several drives report C:, the last
                            // one wins.
                            serial = queryObj["SerialNumber"].ToString();

                            if (diskname == "C:")
                            {
                                // Whitespace is removed so that padded serials hash the same as
                                // unpadded ones.
                                if (serial.Contains(" "))
                                { serialfinal = new string(serial.Where(ch => !char.IsWhiteSpace(ch)).ToArray()); }
                                else
                                serialfinal = serial;
                            }
                        }
                    }
                }
            }
            catch (System.Management.ManagementException ex)
            {
                
                // Only ManagementException is caught here; this marker text replaces the serial so
                // the check below can tell failure apart from success.
                serialfinal = "ошибка активации создания ключа";
            }

            // On failure the marker text is returned unhashed, so the caller gets a readable
            // message instead of an ID; when no drive matched C:, serialfinal stays empty and that
            // empty string is hashed.
            if (serialfinal == "ошибка активации создания ключа")
            {
                serial = serialfinal;
                HostMgd.ApplicationServices.Application.DocumentManager
                .MdiActiveDocument.Editor.WriteMessage("ошибка активации создания ключа");

            }
            else
            serial = HashString(serialfinal);

            return serial;
        }

        /// <summary>
        /// Treats a file as empty when it has no bytes, or when it is under 6 bytes and decodes to
        /// no text.
        /// </summary>
        public static bool IsTextFileEmpty(string fileName)
        {
            FileInfo file = new FileInfo(fileName);
            if (file.Length == 0)
                return true;
            else if (file.Length < 6)
            {
                // ReadAllText drops a byte-order mark, so a 3-byte file holding only a UTF-8 BOM
                // counts as empty, while a 2-byte "\r\n" file does not.
                string content = System.IO.File.ReadAllText(fileName);
                return (content.Length == 0);
            }
            else
                return false;
        }

       /// <summary>
       /// Reads the current time from the Date response header of a web request, so trial and
       /// license expiry do not depend only on the machine clock.
       /// </summary>
       public static System.DateTime GetNistTime()
        {
            try
            {
                Uri nistTimeUrl = new Uri("https://ya.ru");
                var request = System.Net.WebRequest.Create(nistTimeUrl);

                using (var response = request.GetResponse())
                {
                    var headers = response.Headers;
                    // The header uses the RFC 1123 layout; AssumeUniversal reads it as UTC and
                    // returns it converted to local time, the same kind as the fallback below.
                    return DateTime.ParseExact(headers["date"],
                        "ddd, dd MMM yyyy HH:mm:ss 'GMT'",
                        System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat,
                        System.Globalization.DateTimeStyles.AssumeUniversal);
                }
            }
            catch
            {
                // Any network or parse failure falls back to the local clock.
                return DateTime.Now;
            }
        }



    /// <summary>
    /// Remote licensing facility
    /// </summary>
    /// <returns>"Allow" to control/disable commands</returns>
    /// 
        public static bool licenseChekLMFWM()
        {
            // Stays true unless a branch below rejects the key and returns early.
            bool Allow = true;

            
            // Every request in this method goes through this client, which is built again on each
            // call.
            var Api = new LicenseManagerApiInterface("https://licensing.example/", "YOUR_CONSUMER_KEY", "YOUR_CONSUMER_SECRET");

            string inputkey = string.Empty;
            bool gototrial = false;
            string trialkey = string.Empty;
            // Computed before anything else, because the prompt shows it and the trial key and the
            // per-machine license ID are built from it.
            var hardwareid = GetHDDStaticSerialDiskC();

            // CodeBase is a URI, so the directory keeps its scheme prefix.
            String directory = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().CodeBase);

            string licdir = directory;
            // Drops the first six characters, the scheme prefix left by CodeBase, to get a plain
            // file-system path.
            licdir = licdir.Substring(6);

            // The key file sits in the plugin's own folder, which is why writing it can need extra
            // rights.
            string lmfdir = licdir + @"\geotoporlic.txt";

            //Сначала проверяем файл программной лицензии
            FileInfo file = new FileInfo(lmfdir);
            // Holds the latest request outcome; several branches overwrite it before it is read.
            LicenseRequestOutcome LOnew;

            // A missing or empty file starts first-run activation; otherwise the saved key is used
            // without prompting.
            if (!file.Exists || IsTextFileEmpty(lmfdir))
            {

                HostMgd.ApplicationServices.Application.DocumentManager
                .MdiActiveDocument.Editor.WriteMessage("\nid программы: " + hardwareid);
                PromptResult gsr = HostMgd.ApplicationServices.Application.DocumentManager.
                    MdiActiveDocument.Editor.GetString("\nВведите лицензионный ключ для активации лицензии" +
                    "\nили нажмите Enter для активации пробной лицензии: ");
                // Pressing Enter gives an empty string, which the check below turns into trial
                // mode.
                inputkey = gsr.StringResult;

                try
                {
                    // The key is written at once, even when empty, so the next run reads it
                    // instead of prompting again.
                    file.Create().Close();
                    using (System.IO.StreamWriter sw = new System.IO.StreamWriter(lmfdir, false, Encoding.UTF8))
                    {
                        sw.WriteLine(inputkey);
                        sw.Close();
                    }
                }
                catch
                {
                    HostMgd.ApplicationServices.Application.DocumentManager
                    .MdiActiveDocument.Editor.WriteMessage("\nНедостаточно прав для создания/редактирования файла лицензии." +
                    "\nЗапустите САПР с правами администратора." +
                    "\nИли переустановите ГеоТопоРАпп в папку, без ограничений прав доступа." +
                    "\nПрограмма завершила работу.");

                    // Without a writable key file the plugin refuses to run.
                    Allow = false;
                    return Allow;
                }


                if (gsr == null)
                {
                    gototrial = true;
                    trialkey = @"Trial-" + hardwareid;
                }
            }
            else
            {
                // Only the first line of the file is read as the key.
                using (StreamReader lmfKeyRFile = new StreamReader(lmfdir))
                {
                    inputkey = lmfKeyRFile.ReadLine();
                    lmfKeyRFile.Close();
                }
            }

            // An empty key means trial mode; the saved file then stays empty and prompts again on
            // the next run.
            if (inputkey == "")
            {
                gototrial = true;
                trialkey = @"Trial-" + hardwareid;
            }
            
            // Any key longer than 5 characters starting with "Trial" also maps to this machine's
            // trial key, so a trial key typed on another machine still gives one for this
            // hardware; plain "Trial" has length 5 and is not matched.
            if (inputkey.Length > 5 && inputkey.Substring(0,5) == "Trial")
            {
                gototrial = true;
                trialkey = @"Trial-" + hardwareid;
            }

            // The first heartbeat always uses the key as entered, even in trial mode, to detect an
            // unreachable server.
            LOnew = Api.LicenseRequest(LicenseRequestType.Heartbeat, inputkey, null, null);

            //ПРОВЕРКА НА ОНЛАЙН ОШИБКУ ЛИЦЕНЗИИ
            if (Api.LicenseRequest(LicenseRequestType.Heartbeat, inputkey, null, null).WebClientException != null
                && Api.LicenseRequest(LicenseRequestType.Heartbeat, inputkey, null, null).WebClientException.Message.Length > 21
                && Api.LicenseRequest(LicenseRequestType.Heartbeat, inputkey, null, null).WebClientException.Message.Substring(0, 20) == "Этот хост неизвестен")
                {
                HostMgd.ApplicationServices.Application.DocumentManager
                            .MdiActiveDocument.Editor.WriteMessage("\nСервер лицензий недоступен.");
                Allow = false;
                return Allow;
            }

            // Trial mode: create the trial on the server if it is missing, then measure its
            // remaining days.
            if (gototrial)
            {
                //Сначала нужно проверить наличие чего-то подобного в базе
                var onlinecheck = Api.LicenseRequest(LicenseRequestType.Heartbeat, trialkey, null, null);
                if (onlinecheck.APIReturnedSuccess == false)
                {
                    // The trial's expiry is counted from this time, so a failed time lookup bases
                    // it on the local clock.
                    var utcTime = GetNistTime();
                    //создаем и накидываем
                    var newlicense = new License
                        {
                            LicenseKey = trialkey,
                            Status = LicenseStatus.PendingActivation,
                            TimesActivated = 1
                            ,TimesActivatedMax = 2
                            , ExpiresAt = utcTime.AddDays(14)
                        };
                    // The new record is created with PendingActivation status; a heartbeat right
                    // after shows whether the add took effect.
                    LOnew = Api.LicenseRequest(LicenseRequestType.Add, trialkey, newlicense, null);

                    
                    if (Api.LicenseRequest(LicenseRequestType.Heartbeat, trialkey, null, null).APIReturnedSuccess == true)
                    {
                        HostMgd.ApplicationServices.Application.DocumentManager
                        .MdiActiveDocument.Editor.WriteMessage("\nПробная лицензия создана.");
                    }
                    else
                    {
                        //Понижаем версию безопасности, для корректной работы в старых версиях ОС Win
                        ServicePointManager.Expect100Continue = true;
                        // These ServicePointManager settings are process-wide, so every later web
                        // request in the host process uses them too.
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                        // The callback accepts a certificate only when there are no SSL policy
                        // errors.
                        ServicePointManager.ServerCertificateValidationCallback =
                        delegate (object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
                        {
                            return errors == SslPolicyErrors.None;
                        };
                        // Repeats the add after the protocol change, then once more after giving
                        // the default proxy the user's network credentials.
                        if (Api.LicenseRequest(LicenseRequestType.Heartbeat, trialkey, null, null).APIReturnedSuccess == false)
                        {
                            LOnew = Api.LicenseRequest(LicenseRequestType.Add, trialkey, newlicense, null);

                            if (Api.LicenseRequest(LicenseRequestType.Heartbeat, trialkey, null, null).APIReturnedSuccess == true)
                            {
                                HostMgd.ApplicationServices.Application.DocumentManager
                                .MdiActiveDocument.Editor.WriteMessage("\nПробная лицензия создана.");
                            }

                            else
                            {
                                // Changes the default proxy shared by the whole process.
                                System.Net.WebRequest.DefaultWebProxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                                if (Api.LicenseRequest(LicenseRequestType.Heartbeat, trialkey, null, null).APIReturnedSuccess == false)
                                {
                                    LOnew = Api.LicenseRequest(LicenseRequestType.Add, trialkey, newlicense, null);

                                    if (Api.LicenseRequest(LicenseRequestType.Heartbeat, trialkey, null, null).APIReturnedSuccess == true)
                                    {
                                        HostMgd.ApplicationServices.Application.DocumentManager
                                        .MdiActiveDocument.Editor.WriteMessage("\nПробная лицензия создана.");
                                    }
                                    else
                                    {
                                        //Если не выходит сделать пробную, то надо выйти
                                        HostMgd.ApplicationServices.Application.DocumentManager
                                        .MdiActiveDocument.Editor.WriteMessage("\nПробная лицензия не создана."
                                        + "Ошибка доступа к серверу лицензирования:" + "\n \"" +
                                        LOnew.WebClientException.Message + "\"" +
                                        "\nПрограмма завершила работу");
                                        // All three attempts to create the trial failed, so the
                                        // error from the last add is shown and the plugin stops.
                                        Allow = false;
                                        return Allow;
                                    }
                                }
                                else
                                {
                                    // The trial already exists on the server, so its stored record
                                    // is downloaded and checked for expiry.
                                    LOnew = Api.LicenseRequest(LicenseRequestType.Download, trialkey, null, null);

                                    // A second download is made here; only the first record in the
                                    // result is used.
                                    var curtrial = Api.LicenseRequest(LicenseRequestType.Download, trialkey, null, null).Licences[0];
                                    var curdate = utcTime;

                                    System.DateTime dateUTC = (DateTime)curdate;
                                    // The date built from curdate is replaced at once by the
                                    // expiry date at midnight.
                                    dateUTC = curtrial.ExpiresAt.Value.Date;
                                    // Expiry midnight minus the current time, truncated to whole
                                    // days: expiring on the 10th, at 15:00 on the 9th gives 0 days
                                    // and a warning, at 15:00 on the 10th still gives 0, and at
                                    // 01:00 on the 11th gives -1 and the trial ends.
                                    var trialdays = dateUTC - curdate;
                                    var someddays = trialdays.Days;
                                    var outcome = LOnew.Licences[0].ExpiresAt.Value.Date - curdate;
                                    var days = trialdays.Days;

                                    var dateexpire = dateUTC.ToString("d");

                                    if (days < 0)
                                    {
                                        HostMgd.ApplicationServices.Application.DocumentManager
                                        .MdiActiveDocument.Editor.WriteMessage("\nСрок действия Пробной лицензии на этом ПК истек: " + dateexpire + " в 23:59:59 по Мск.");
                                        // Deleting the key file makes the next run prompt for a
                                        // new key.
                                        File.Delete(lmfdir);
                                        Allow = false;
                                        return Allow;
                                    }
                                    else if (days <= 7)
                                    {
                                        HostMgd.ApplicationServices.Application.DocumentManager
                                        .MdiActiveDocument.Editor.WriteMessage("\nСрок действия Пробной лицензии на этом ПК истекает: " + dateexpire + " в 23:59:59 по Мск.");
                                    }
                                }
                            }
                        }
                        else
                        {

                            // Reached when the trial already exists after the protocol change; the
                            // expiry check is the same as above.
                            LOnew = Api.LicenseRequest(LicenseRequestType.Download, trialkey, null, null);

                            var curtrial = Api.LicenseRequest(LicenseRequestType.Download, trialkey, null, null).Licences[0];
                            var curdate = utcTime;

                            System.DateTime dateUTC = (DateTime)curdate;
                            dateUTC = curtrial.ExpiresAt.Value.Date;
                            var trialdays = dateUTC - curdate;
                            var someddays = trialdays.Days;
                            var outcome = LOnew.Licences[0].ExpiresAt.Value.Date - curdate;
                            var days = trialdays.Days;

                            var dateexpire = dateUTC.ToString("d");

                            if (days < 0)
                            {
                                HostMgd.ApplicationServices.Application.DocumentManager
                                .MdiActiveDocument.Editor.WriteMessage("\nСрок действия Пробной лицензии на этом ПК истек: " + dateexpire + " в 23:59:59 по Мск.");
                                File.Delete(lmfdir);
                                Allow = false;
                                return Allow;
                            }
                            else if (days <= 7)
                            {
                                HostMgd.ApplicationServices.Application.DocumentManager
                                .MdiActiveDocument.Editor.WriteMessage("\nСрок действия Пробной лицензии на этом ПК истекает: " + dateexpire + " в 23:59:59 по Мск.");
                            }
                        }
                    }
                }
                else
                {
                    // The trial already existed on the first heartbeat, so no record is added and
                    // only its expiry is checked, with a fresh time lookup.
                    LOnew = Api.LicenseRequest(LicenseRequestType.Download, trialkey, null, null);

                    var curtrial = Api.LicenseRequest(LicenseRequestType.Download, trialkey, null, null).Licences[0];
                    // Unlike the branches above, the current time is fetched again here.
                    var curdate = GetNistTime();

                    System.DateTime dateUTC = (DateTime)curdate;
                    dateUTC = curtrial.ExpiresAt.Value.Date;
                    var trialdays = dateUTC - curdate;
                    var someddays = trialdays.Days;
                    var outcome = LOnew.Licences[0].ExpiresAt.Value.Date - curdate;
                    var days = trialdays.Days;

                    var dateexpire = dateUTC.ToString("d");

                    // Negative days end the trial; 0 to 7 days left only warns and lets the plugin
                    // run.
                    if (days < 0)
                    {
                        HostMgd.ApplicationServices.Application.DocumentManager
                        .MdiActiveDocument.Editor.WriteMessage("\nСрок действия Пробной лицензии на этом ПК истек: " + dateexpire + " в 23:59:59 по Мск.");
                        File.Delete(lmfdir);
                        Allow = false;
                        return Allow;
                    }
                    else if (days <= 7)
                    {
                        HostMgd.ApplicationServices.Application.DocumentManager
                        .MdiActiveDocument.Editor.WriteMessage("\nСрок действия Пробной лицензии на этом ПК истекает: " + dateexpire + " в 23:59:59 по Мск.");
                    }

                }
            }
            //если лицензионный ключ не пробный
            else
            {
                //проверяем активна ли лицензия
                if (Api.LicenseRequest(LicenseRequestType.Heartbeat, inputkey, null, null).APIReturnedSuccess == false)
                {
                    //Понижаем версию безопасности, для корректной работы в старых версиях ОС Win
                    var previousProtocol = ServicePointManager.SecurityProtocol;
                    // Protocol settings are changed only after a failed heartbeat, and the
                    // previous protocol is restored if the new value is rejected.
                    ServicePointManager.Expect100Continue = true;
                    try
                    {
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                    }
                    catch
                    {
                        ServicePointManager.SecurityProtocol = previousProtocol;
                    }
                    ServicePointManager.ServerCertificateValidationCallback =
                    delegate (object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
                    {
                        return errors == SslPolicyErrors.None;
                    };
                }

                // Creating this proxy object changes no request settings; the heartbeat below
                // decides.
                if (Api.LicenseRequest(LicenseRequestType.Heartbeat, inputkey, null, null).APIReturnedSuccess == false)
                {
                    var WebProxy = new WebProxy();
                    WebProxy.Credentials = CredentialCache.DefaultCredentials;
                }

                // After these retries a key that still fails the heartbeat is treated as invalid
                // and its file is removed.
                if (Api.LicenseRequest(LicenseRequestType.Heartbeat, inputkey, null, null).APIReturnedSuccess == false)
                {
                    HostMgd.ApplicationServices.Application.DocumentManager
                    .MdiActiveDocument.Editor.WriteMessage("Лицензия не действительна.");
                    File.Delete(lmfdir);
                    Allow = false;
                    return Allow;
                }

                //если лицензия в первый раз активирована, то запоминаем компьютер
                LOnew = Api.LicenseRequest(LicenseRequestType.Download, inputkey, null, null);
                // The downloaded record tells whether the key was ever activated and when it
                // expires.
                var olicense = Api.LicenseRequest(LicenseRequestType.Download, inputkey, null, null).Licences[0];
                // A second server record named key plus machine ID ties a paid key to a computer.
                var licenseId = inputkey + "-" + hardwareid;

                //Сохраняем только в том случае, если лицензия не была ранее активирована
                if (olicense.TimesActivated == null)
                {
                    LOnew = Api.LicenseRequest(LicenseRequestType.Activate, inputkey, null, null);

                    if (Api.LicenseRequest(LicenseRequestType.Heartbeat, licenseId, null, null).APIReturnedSuccess == false)
                    {
                        var newlicense = new License
                        {
                            LicenseKey = licenseId
                            ,
                            Status = LicenseStatus.PendingActivation
                                            ,
                            TimesActivated = 0
                                            ,
                            TimesActivatedMax = 2

                        };
                        LOnew = Api.LicenseRequest(LicenseRequestType.Add, licenseId, newlicense, null);
                    }
                }
                else
                {
                    // For an already activated key, the machine record must exist, so the same key
                    // on another computer is rejected.
                    if (Api.LicenseRequest(LicenseRequestType.Heartbeat, licenseId, null, null).APIReturnedSuccess == false)
                    {
                        HostMgd.ApplicationServices.Application.DocumentManager
                           .MdiActiveDocument.Editor.WriteMessage("\nЛицензия не действительна для этого ПК.");
                        File.Delete(lmfdir);
                        Allow = false;
                        return Allow;
                    }
                }

                // The remaining days are measured against network time, or the local clock if that
                // lookup fails.
                var curdt = GetNistTime();

                System.DateTime dateUTC = curdt;
                // An explicit expiry date wins; otherwise the expiry is the creation date plus
                // ValidFor days, for example created on the 1st with ValidFor 30 gives the 31st.
                if (olicense.ExpiresAt != null)
                    dateUTC = olicense.ExpiresAt.Value.Date;
                else
                    dateUTC = olicense.CreatedAt.Value.Date.AddDays((double)olicense.ValidFor.Value);

                // As in the trial checks, Days truncates toward zero, so the key stays valid
                // through its expiry date.
                var dte = dateUTC - curdt;

                var days = dte.Days;

                // An expired key removes the file so the user is prompted for a new one next time.
                if (days < 0)
                {
                    HostMgd.ApplicationServices.Application.DocumentManager
                    .MdiActiveDocument.Editor.WriteMessage("\nСрок действия лицензии истек.");
                    File.Delete(lmfdir);
                    Allow = false;
                    return Allow;
                }
                else if (days <= 7)
                {
                    // Only the date part is shown, in the current culture's short date format.
                    var dateexpire = dateUTC.ToString("d");

                    HostMgd.ApplicationServices.Application.DocumentManager
                    .MdiActiveDocument.Editor.WriteMessage("\nСрок действия лицензии истекает: " + dateexpire + " в 23:59:59 по Мск.");
                }
            }
            // Reached only when no check rejected the key.
            return Allow;
        }
    }
}
