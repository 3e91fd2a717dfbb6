/*
 * Manages an RSA key pair kept in secure settings, registers its public half with a store server
 * over HTTP, and uses it to list, download and locally re-encrypt device archives. Progress is
 * kept in the string State: "1" once a key pair exists, "2" once the server accepted the public
 * key, and "3" after a download. A 404 from a store list or store request drops State back to "1".
 * The listing and download methods first run CheckKeyStatus, which creates and exchanges keys as
 * needed. They then call the server through ReadCodeAsync or ReadContentAsync, which build the URL
 * from preferences and turn any exception into a zero status code.
 */
using Configurator.BL.XMLStorage.FileStore;
using Configurator.Infrastructure.Consts;
using Configurator.Infrastructure.Enums;
using Configurator.Infrastructure.Interfaces;
using Configurator.Infrastructure.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace Configurator.BL.Services {
    public class SecureService : ISecureService {
        private IFileService _fileService;
        private ISecureSettings _secureSettings;
        private IDriverStoreService _driverStoreService;

        private readonly ILogger<SecureService> _logger;
        private readonly IHttpClientFactory _httpClientFactory;

        /// <summary>
        /// Copied into UniversalPr by CreateKeyAsync; MoveGlobalArchiveToLocal later hands
        /// UniversalPr to the decrypt strategy.
        /// </summary>
        private string _private_pem = "<ENCRYPTED_PRIVATE_KEY_PEM>";
        /// <summary>
        /// Source folder scanned by MoveGlobalArchiveToLocal; the files in its subfolders are
        /// deleted after their archives are re-encrypted.
        /// </summary>
        private readonly string _localStorePath = "C:/temp/configurator";
        /// <summary>
        /// Root of the local archive store; downloaded files and re-encrypted archives go into
        /// per-store subfolders under it.
        /// </summary>
        private readonly string _arcDir = DefaultSettings.GetDefaultArcDir();

        public SecureService(
            IFileService fileService,
            IDriverStoreService ds,
            ISecureSettings settings,
            ILoggerFactory loggerFactory,
            IHttpClientFactory httpClientFactory)
        {
            _fileService = fileService;
            _secureSettings = settings;
            _driverStoreService = ds;
            _logger = loggerFactory.CreateLogger<SecureService>();
            _httpClientFactory = httpClientFactory;
        }

        public async Task<StoreUpdateStatus> CheckStorageStatusAsync() {
            StoreUpdateStatus serverState = await CheckServerStateAsync();
            StoreUpdateStatus localState = await CheckLocalStateAsync();
            // Both results are merged with a bitwise OR, so the returned value carries the bits of
            // the server state and the local state together.
            StoreUpdateStatus result = localState | serverState;
            return result;
        }

        private async Task<StoreUpdateStatus> CheckServerStateAsync() {
            HttpStatusCode code = await ReadCodeAsync(
                 new BaseRequest {
                     Api = $"KeepAlive",
                     Type = HttpMethod.Get,
                     TimeoutMs = 1000
                 }
             );
            // Any code outside 200-299, including the zero that ReadCodeAsync returns on a timeout
            // or network error, is reported as InvalidToken.
            return IsSuccessStatusCode(code) ? StoreUpdateStatus.Success : StoreUpdateStatus.InvalidToken;
        }

        private Task<StoreUpdateStatus> CheckLocalStateAsync() {
            // A null or unlisted State (for example "4") falls to default and counts as Success.
            switch (_secureSettings.State) {
                case "0":
                case "1":
                case "2":
                    return Task.FromResult(StoreUpdateStatus.NotFound);

                case "3":
                    return Task.FromResult(StoreUpdateStatus.PartialSuccess);

                default:
                    return Task.FromResult(StoreUpdateStatus.Success);
            }
        }

        public async Task CreateKeyAsync() {
            string privateKey = _secureSettings.LocalPr;
            string publicKey = _secureSettings.LocalPub;
            string state = _secureSettings.State;
            string id = _secureSettings.Id;
            if (string.IsNullOrEmpty(id)) {
                // A new id is generated only here and is saved to settings only if a new key pair
                // is created below.
                id = Guid.NewGuid().ToString();
            }

            // Returns early only when both keys are present and State is "1"; with State "2" or
            // "3" a new pair is still generated and State falls back to "1".
            if (!(string.IsNullOrEmpty(privateKey) | string.IsNullOrEmpty(publicKey)) && state == "1") {
                return;
            }
            using (RSA rsa = RSA.Create(2048)) {
                try {
                    string rsaPrivateKey = rsa.ExportRSAPrivateKeyPem();
                    string rsaPublicKey = rsa.ExportRSAPublicKeyPem();

                    _secureSettings.LocalPr = rsaPrivateKey;
                    _secureSettings.LocalPub = rsaPublicKey;
                    // The universal key is stored together with the new local pair, so after this
                    // call it is ready for MoveGlobalArchiveToLocal.
                    _secureSettings.UniversalPr = _private_pem;
                    _secureSettings.State = "1";
                    _secureSettings.Id = id;
                } finally {
                    // Clear runs in finally so the key material in the RSA object is wiped even if
                    // a PEM export throws.
                    rsa.Clear();
                }
                // Runs after the settings hold the new pair; archives written by
                // MoveGlobalArchiveToLocal were encrypted with the previous LocalPub.
                await DeleteArchives();
            }
        }

        public async Task ExchangeKeysAsync() {
            // Only a freshly created pair (State "1") is sent; the method does nothing in any
            // other state.
            if (_secureSettings.State != "1") {
                return;
            }
            if (!await SendKeyToServer()) {
                // "Не удалось отправить ключ"
                return;
            }
            // "Ключи успешно обменены"
            _secureSettings.State = "2";
        }

        private async Task<bool> SendKeyToServer() {
            string id = _secureSettings.Id;
            string publicKey = _secureSettings.LocalPub;

            // POSTs the public key as a JSON KeyModel body; CreateMsg attaches a body only for
            // POST requests of type ContentRequest, and the default 5000 ms timeout applies.
            HttpStatusCode code = await ReadCodeAsync(
                new ContentRequest {
                    Api = $"SetKey/{id}",
                    Type = HttpMethod.Post,
                }.AddContent(
                    new KeyModel {
                        PublicKey = publicKey
                    }
                )
            );
            return IsSuccessStatusCode(code);
        }

        public async Task<DeviceStoreModel> GetArchiveDataAsync(string line) {
            // If keys cannot be exchanged, an InvalidToken result with an empty list is returned,
            // and local files are not listed.
            if (! await CheckKeyStatus()) {
                return new DeviceStoreModel() {
                    Status = StoreUpdateStatus.InvalidToken,
                    Store = new List<DeviceStoreItem>(),
                };
            }

            List<DeviceStoreItem> localFiles = GetLocalFiles();
            StoreUpdateStatus status = await CheckServerStateAsync();
            // When the server is unreachable, local files are still returned so the caller can
            // work offline.
            if (status == StoreUpdateStatus.InvalidToken) {
                return new DeviceStoreModel() { Status = status, Store = localFiles };
            }

            string id = _secureSettings.Id;
            var (code, content) = await ReadContentAsync<StoreModel>(
                new BaseRequest {
                    Api = $"/GetStoreList/{id}/{line}",
                    Type = HttpMethod.Get,
                }
            );
            if (code == HttpStatusCode.NotFound) {
                // A 404 here resets State to "1"; the next CheckKeyStatus then skips key creation,
                // since keys exist in state "1", and resends the public key.
                _secureSettings.State = "1";
            }
            // Content is null for a non-2xx reply, an exception or a JSON null body; in each case
            // only local files are returned.
            if (content == null) {
                return new DeviceStoreModel() { Status = status, Store = localFiles };
            }

            var serverFiles = content.Store.Select(fileName => {
                // определяем, нужна ли ссылка на загрузку данного файла
                FileStates states;
                var localfile = localFiles.FirstOrDefault(l => l.DeviceSystem == fileName.Name);
                if (localfile != null) {
                    states = FileStates.Local;
                    // Marking changes the existing localFiles entry rather than the new item, so
                    // the Update flag reaches the result through localFiles.
                    if (CheckChangeTSFile(fileName.Name, fileName.ChangeTS)) {
                        localfile.State = FileStates.Update;
                    }
                } else {
                    states = FileStates.NotLoaded;
                }
                return new DeviceStoreItem {
                    DeviceSystem = fileName.Name,
                    State = states,
                    Version = ExtractVersionFromFileName(fileName.Name),
                    DeviceType = ExtractDeviceTypeFromFileName(fileName.Name)
                };
            }).ToList();

            // The result is every local file, some marked Update, plus only the server files that
            // have no local copy, so no name appears twice.
            var storeModel = new DeviceStoreModel {
                Status = status,
                Store = localFiles.Concat(
                    serverFiles.Where(w => w.State == FileStates.NotLoaded)
                    ).ToList()
            };
            return storeModel;
        }

        private async Task<bool> CheckKeyStatus() {
            string state = _secureSettings.State;
            // State "3" also counts as exchanged, because DownloadArchiveAsync only sets it after
            // a successful key check.
            if (state == "2" || state == "3") {
               return true;
            }
            await CreateKeyAsync();
            await ExchangeKeysAsync();
            state = _secureSettings.State;
            // Only "2" is accepted after the retry; if creation succeeded but the exchange failed,
            // State is "1" and false is returned.
            if (state == "2") {
               return true;
            }
            return false;
        }

        public async Task<StoreUpdateStatus> DownloadArchivesAsync(string line) {
            // With a null device system the request path ends in an empty segment,
            // "/GetStore/{id}/{line}/".
            return await DownloadArchiveAsync(line, null);
        }

        public async Task<List<FileDeleteResult>> DeleteArchives(string deviceSystem = null) {
            // deviceSystem is passed straight through; null is the default used when all archives
            // are targeted.
            List<FileDeleteResult> deletedFiles = _fileService.DeleteFiles("", deviceSystem);
            // The driver store is refreshed only when at least one file was actually removed.
            if (deletedFiles.Any(a => a.IsDelete)) {
                _driverStoreService.UpdateStore(deletedFiles);
            }
            return deletedFiles;
        }
        public async Task<StoreUpdateStatus> DownloadArchiveAsync(string line, string deviceSystem) {
            // A failed key check is reported as NotFound, not InvalidToken as in
            // GetArchiveDataAsync.
            if (! await CheckKeyStatus()) {// при невозможности - выход
                return StoreUpdateStatus.NotFound;
            }

            string id = _secureSettings.Id;
            var (code, content) = await ReadContentAsync<ServerStoreModel>(
                new BaseRequest {
                    Api = $"/GetStore/{id}/{line}/{deviceSystem}",
                    Type = HttpMethod.Get,
                }
            );
            if (code == HttpStatusCode.NotFound) {
                _secureSettings.State = "1";
            }
            if (content == null || content.Store.Count == 0) {
                return StoreUpdateStatus.NotFound;
            }

            // Files are grouped by store name so each store is refreshed once, after all of its
            // files have been written.
            foreach (var group in from item in content.Store
                                  group item by item.StoreName into g
                                  select g) {
                foreach (var item in group) {
                    // Exceptions from SaveFileFromBase64 (bad Base64, a path outside the archive
                    // folder, IO errors) are not caught here and end the download.
                    SaveFileFromBase64(item.Name, item.Type, item.StoreName, item.Data); //сохраняем файлы в кэш
                }
                _driverStoreService.UpdateStore(group.Key, null); // обновляем стораджи измененных файлов
            }

            // Set only after every file was saved; PartialSuccess is the code used for a completed
            // download throughout this class.
            _secureSettings.State = "3";
            return StoreUpdateStatus.PartialSuccess;
        }

        public async Task<DeviceStoreModel> GetActualStoreList(string line, string updateLine ) {
            DeviceStoreModel files = await GetArchiveDataAsync(line);
            IEnumerable<DeviceStoreItem> downloadFiles;
            // An InvalidToken result from GetArchiveDataAsync is passed back unchanged, with no
            // download attempts.
            if (files.Status == StoreUpdateStatus.InvalidToken) {
                return files;
            }
            // "custom" downloads only files whose server copy is newer, "full" also fetches files
            // not yet present locally, and any other value downloads nothing.
            if (updateLine == "full" || updateLine == "custom") {

                downloadFiles = files.Store.Where(w => w.State == FileStates.Update);
                if (updateLine == "full") {
                    downloadFiles = downloadFiles.Concat(files.Store.Where(w => w.State == FileStates.NotLoaded));
                }

                // Each file is downloaded in its own request, one after another; a file that fails
                // keeps its Update or NotLoaded state.
                foreach (DeviceStoreItem file in downloadFiles) {
                    if (await DownloadArchiveAsync(line, file.DeviceSystem) == StoreUpdateStatus.PartialSuccess)
                        file.State = FileStates.Local;
                }
            }

            // The local list is read again from disk so newly downloaded files appear as Local;
            // files still NotLoaded are appended, and the status is always PartialSuccess.
            return new DeviceStoreModel {
                Status = StoreUpdateStatus.PartialSuccess,
                Store = GetLocalFiles().Concat(
                    files.Store.Where(w => w.State == FileStates.NotLoaded)
                    ).ToList()
            };
        }

        private List<DeviceStoreItem> GetLocalFiles() {
            // Each name reported by the file service as local becomes an item whose version and
            // device type are parsed from the name.
            return _fileService.GetFiles(GetFileState.Local)
                .Select(fileName => new DeviceStoreItem {
                    DeviceSystem = fileName,
                    State = FileStates.Local,
                    Version = ExtractVersionFromFileName(fileName),
                    DeviceType = ExtractDeviceTypeFromFileName(fileName)
                }
                ).ToList();
        }
         

        private bool CheckChangeTSFile(string filename, DateTime changeTSFileServer) {
            if (string.IsNullOrWhiteSpace(filename)) {
                return false;
            }
            // The cache file is matched by the part of its name before the first dot, so
            // "abc.zip.lbin" matches "abc"; First requires such a file to exist.
            var localFileTime = System.IO.File.GetLastWriteTimeUtc(_fileService.GetFiles(GetFileState.Cache).First(f => Path.GetFileName(f).Split('.')[0] == filename));
            // The local UTC write time is compared with the server change time; a newer server
            // time means the file needs updating.
            if (localFileTime < changeTSFileServer) {
                return true;
            }
            return false;
        }

        private void SaveFileFromBase64(string name, string type, string storeName, string base64Data) {
            string filePath = Path.GetFullPath(Path.Combine(_arcDir, storeName, name + type));
            // The combined path is resolved first, and any storeName or name that leads outside
            // the archive root makes the method throw InvalidDataException.
            if (!filePath.StartsWith(Path.GetFullPath(_arcDir) + Path.DirectorySeparatorChar)) {
                throw new InvalidDataException($"{storeName}/{name}{type} is outside the archive folder");
            }
            if (!Directory.Exists(Path.GetDirectoryName(filePath))) {
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            }

            byte[] fileBytes = Convert.FromBase64String(base64Data);
            // An existing file at the same path is overwritten.
            File.WriteAllBytes(filePath, fileBytes);
        }

        private string ExtractVersionFromFileName(string deviceSystem) {
            // The text after the last underscore and before the first dot gets a dot inserted at
            // index 2; for "X_0105.zip" this gives "01.05", then "1.05". The text must have at
            // least two characters.
            string version = deviceSystem.Split('_').Last().Split('.').First().Insert(2, ".");
            if (version[0] == '0') {
                return version.Substring(1);
            }
            return version;
        }

        private string ExtractDeviceTypeFromFileName(string deviceSystem) {
            // Only names containing "ECL-3R" get a device type; all others return null.
            if (!deviceSystem.Contains("ECL-3R")) {
                return null;
            }
            // Takes the first two characters after the last hyphen: "ECL-3R-36_0105" splits into
            // "ECL", "3R", "36_0105", so the code "36" is looked up.
            var typeCode = deviceSystem.Split('-').Last().Substring(0, 2);
            DeviceConsts.deviceType.TryGetValue(typeCode, out string type);
            if (type == null) {
                return null;
            }
            return "ECL3 " + type;
        }

        private Uri GetStoreUrl() {
            try {
                var settings = System.Text.Json.JsonSerializer.Deserialize<StoreSettings>(
                    Preferences.Get("StoreSettings", "{}"));
                var r = settings.Server;
                if (string.IsNullOrWhiteSpace(r)) {
                    r = DefaultSettings.StoreServer();
                }
                if (r.StartsWith("//")) {// если схема не указанна - подставляем http
                    r = "http:" + r;
                } else if (!r.Contains("://")) {
                    r = "http://" + r;
                }
                UriBuilder uriBuilder = new UriBuilder(r);
                if (uriBuilder.Uri.IsDefaultPort) {
                    uriBuilder.Port = 8888;
                }
                // Path and query are cleared so API names resolve against the bare scheme, host
                // and port.
                uriBuilder.Path = null;
                uriBuilder.Query = null;
                return uriBuilder.Uri;
            } catch (Exception e) {
                _logger.LogError(e, "Невозможно создать действительный URL.");
                // The original exception is logged, then replaced by a plain Exception;
                // ReadCodeAsync and ReadContentAsync catch it because CreateMsg runs inside their
                // try blocks.
                throw new Exception("Невозможно создать действительный URL.");
            }
        }

        private async Task<HttpStatusCode> ReadCodeAsync(BaseRequest r) {
            try {
                HttpRequestMessage req = CreateMsg(r);
                var resp = await SendRequestAsync(req, r.TimeoutMs, readContent: false);
                var c = resp.StatusCode;
                _logger?.LogDebug($"[{r.Api}] response code: {c}");
                return c;
            } catch (Exception e) {
                _logger?.LogError(e, $"[{r.Api}] error");
                // default(HttpStatusCode) is 0, which IsSuccessStatusCode treats as failure, so
                // callers see every exception as an unsuccessful call.
                return default(HttpStatusCode);
            }
        }

        private async Task<(HttpStatusCode, T)> ReadContentAsync<T>(BaseRequest r) {
            try {
                HttpRequestMessage req = CreateMsg(r);
                var resp = await SendRequestAsync(req, r.TimeoutMs, readContent: true);
                // A non-2xx reply returns its code with default content and skips reading the
                // body.
                if (!IsSuccessStatusCode(resp.StatusCode)) {
                    return (resp.StatusCode, default);
                }
                string responseString = await resp.Content.ReadAsStringAsync();
                _logger?.LogDebug($"[{r.Api}] response code: {resp.StatusCode}");
                // The body is deserialized with Newtonsoft.Json; a "null" body yields null content
                // together with a 2xx code.
                return (resp.StatusCode, JsonConvert.DeserializeObject<T>(responseString));
            } catch (Exception e) {
                _logger?.LogError(e, $"[{r.Api}] error");
                return (default(HttpStatusCode), default(T));
            }
        }

        private HttpRequestMessage CreateMsg(BaseRequest r) {
            // The API path is resolved against the base URL; a leading slash, as in
            // "/GetStore/...", makes it start at the root.
            var apiUrl = new Uri(GetStoreUrl(), r.Api);
            var req = new HttpRequestMessage(r.Type, apiUrl);

            if (r.Type == HttpMethod.Post && r is ContentRequest cr) {
                req.Content = new StringContent(cr.ContentString, Encoding.UTF8, "application/json");
            }

            return req;
        }

        private async Task<HttpResponseMessage> SendRequestAsync(HttpRequestMessage httpRequest,
            int? ts = null,
            bool tryAuth = true,
            bool readContent = true
        ) {
            // A new client is taken from the factory on each call, so the per-request timeout set
            // below affects only this request.
            using var httpClient = _httpClientFactory.CreateClient();
            if (ts != null) {
                httpClient.Timeout = TimeSpan.FromMilliseconds(ts.Value);
            }
            // ResponseHeadersRead returns once headers arrive, which is enough for calls that only
            // need the status code.
            HttpCompletionOption option = readContent ? HttpCompletionOption.ResponseContentRead : HttpCompletionOption.ResponseHeadersRead;
            return await httpClient.SendAsync(httpRequest, option);
        }
        private bool IsSuccessStatusCode(HttpStatusCode code) {
            return (int)code >= 200 && (int)code <= 299;
        }

        public async Task MoveGlobalArchiveToLocal() {
           
            // проверяем доступность глобального хранилища 
            if (!Directory.Exists(_localStorePath)) {
                return;
            }
            // проверяем наличие локального хранилища 
            if (!Directory.Exists(_arcDir)) {
                Directory.CreateDirectory(_arcDir);
            }

            ArchiveStreamStrategy zipStrategy = new ArchiveStreamStrategy();
            // Archives ending in .zip.bin are decrypted with the universal key and Word before
            // being read as zip; plain .zip files go straight to the zip strategy.
            DecryptArchiveStrategy decryptStrategy = new DecryptArchiveStrategy(zipStrategy, _secureSettings.UniversalPr, _secureSettings.Word);

            var catalogs = Directory.GetDirectories(_localStorePath);
            foreach (var devicepath in catalogs) {// берем подкаталог
                                                  // собираем список файлов для переноса в локальное хранилище (архивы)
                string[] allfiles = new[] { "*.zip", "*zip.bin" }.SelectMany(s => Directory.GetFiles(devicepath, s)).ToArray();
                if (allfiles.Any()) {
                    // имя устройства
                    string device = Path.GetFileName(devicepath);
                    string storagepath = Path.Combine(_arcDir, device);
                    if (!Directory.Exists(storagepath)) {//если нет каталога с таким именем необходимо добавить
                        Directory.CreateDirectory(storagepath);
                    }

                    // читаем каждый файл
                    foreach (var arcname in allfiles) {
                        FileStoreBase strategy;
                        string name = Path.GetFileName(arcname);
                        // sysname is the name up to the first dot, so "a.b.zip" gives "a", and the
                        // output is named "a.zip.lbin".
                        string sysname = name.Substring(0, name.IndexOf('.'));
                        if (name.EndsWith(".zip.bin")) {
                            strategy = decryptStrategy;
                        } else if (name.EndsWith(".zip")) {
                            strategy = zipStrategy;
                        } else {
                            // The "*zip.bin" pattern can also match names that end in neither
                            // suffix; such files are skipped but are still deleted below.
                            continue;
                        }

                        Stream ms = strategy.GetXmlFileStreamByName(arcname, ".");
                        string publicKey = _secureSettings.LocalPub;
                        // Each archive is re-encrypted with the current LocalPub, so only the
                        // matching LocalPr can open the .zip.lbin file.
                        byte[] encrypted = EnCript(ms, publicKey);
                        string encryptedName = sysname +".zip.lbin";
                        File.WriteAllBytes(Path.Combine(storagepath, encryptedName), encrypted);
                        
                        
                    }
                    // удаляем файлы устройства в глобальном хранилище
                    foreach (var file in Directory.EnumerateFiles(Path.Combine(_localStorePath, device), "*", SearchOption.AllDirectories)) {
                        try {
                            File.Delete(file);
                        } catch (Exception) {
                           
                        }
                    }
                }
            }
        }

        private byte[] EnCript(Stream mStream, string publicKeyPem) {
            try {
                using (var memoryStream = new MemoryStream()) {
                    using Aes aes = Aes.Create();
                    aes.Mode = CipherMode.CBC;
                    // Aes.Create supplies a fresh random key and IV for each file, so no two
                    // outputs share a data key.
                    byte[] key = aes.Key;
                    byte[] iv = aes.IV;

                    byte[] encryptKey = EncriptKey(key, publicKeyPem);
                    memoryStream.Write(iv, 0, iv.Length);// iv записываем первым чтоб данных аес
                    // The layout is IV, then a 2-byte length, then the RSA-encrypted key, then the
                    // ciphertext; with a 2048-bit RSA key and a 16-byte IV the header is 16 + 2 +
                    // 256 = 274 bytes.
                    memoryStream.Write(BitConverter.GetBytes((ushort)encryptKey.Length));// затем длину ключа
                    memoryStream.Write(encryptKey, 0, encryptKey.Length);// затем ключ шифрованный
                    // The CryptoStream must be disposed before ToArray so the final padded block
                    // is written; ToArray still works after the MemoryStream has been closed.
                    using (CryptoStream cs = new CryptoStream(memoryStream, aes.CreateEncryptor(), CryptoStreamMode.Write)) {// и сам файл
                        mStream.CopyTo(cs);
                    }
                    return memoryStream.ToArray();
                }
            } catch (Exception) {

                // Any failure during encryption yields null instead of an exception.
                return null;
            }
        }
        private byte[] EncriptKey(byte[] key, string publicKeyPem) {
            using (RSA rsa = RSA.Create()) {

                // ImportFromPem accepts the "RSA PUBLIC KEY" PEM that ExportRSAPublicKeyPem
                // produces in CreateKeyAsync.
                rsa.ImportFromPem(publicKeyPem);
                return rsa.Encrypt(key, RSAEncryptionPadding.Pkcs1);
            }
        }


        private class BaseRequest {
            public HttpMethod Type { get; set; }
            public string Api { get; set; }
            /// <summary>
            /// Calls that do not set a timeout wait up to 5000 ms; the keep-alive check lowers this
            /// to 1000 ms.
            /// </summary>
            public int? TimeoutMs { get; set; } = 5000;
        }
        private class ContentRequest : BaseRequest {
            public string ContentString { get; protected set; }

            public ContentRequest AddContent<T>(T model) {
                // The body is serialized at once with Newtonsoft.Json, and this is returned so the
                // call can be chained onto a new request inside an argument list.
                ContentString = JsonConvert.SerializeObject(model);
                return this;
            }
        }

    }
}
