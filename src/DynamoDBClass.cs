/*
 * Exposes static entry points that read and write the DynamoDB tables Licenses, Company,
 * TemplateStore and Instances. Results come back as JSON text or as bool and int status values,
 * and the MarshalAs attributes pass strings as UTF-16 for native callers. DllSetAWSCredentials
 * must run first: it fills the static key, secret, region and log folder that the DynamoDB methods
 * read. Each of those methods builds its own AmazonDynamoDBClient from that state and disposes it
 * before returning. Reads map DynamoDB attribute dictionaries into model objects, registration
 * loads add company data by CompanyID, and writes map models back into attribute dictionaries.
 * When a log folder is set, caught errors are appended to AwsErrors.log and responses to
 * AwsResponses.log.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using Amazon;
using Amazon.DynamoDBv2;
using Amazon.DynamoDBv2.Model;
using AscentFunctions.Models;
using Newtonsoft.Json;

namespace AscentFunctions
{
    /// <summary>
    /// All members are static, so the credentials and log folder are shared by the whole process.
    /// The most recent DllSetAWSCredentials call applies to every later request.
    /// </summary>
    public class DynamoDBClass
    {
        /// <summary>
        /// Access key ID passed to every AmazonDynamoDBClient constructor in this class. Only
        /// DllSetAWSCredentials assigns it.
        /// </summary>
        private static string AccessKeyID;
        /// <summary>
        /// Secret paired with AccessKeyID. Both are overwritten together on each
        /// DllSetAWSCredentials call, null or empty values included.
        /// </summary>
        private static string SecretAccessKey;
        /// <summary>
        /// DynamoDB region endpoint. DllSetAWSCredentials always assigns it, either USEast2 or
        /// USWest2.
        /// </summary>
        private static RegionEndpoint Region;
        /// <summary>
        /// Folder that holds AwsErrors.log and AwsResponses.log. While it is null, every logging
        /// branch is skipped. Once set, it can be changed but not cleared, because
        /// DllSetAWSCredentials ignores a null or empty path.
        /// </summary>
        private static string LogFilePath;

        /// <summary>
        /// Tests network reachability by sending one ICMP echo and returning true only on a
        /// successful reply. It touches no shared state, so it can be called before
        /// DllSetAWSCredentials.
        /// </summary>
        public static bool DllCheckInternetAvailable()
        {
            try
            {
                using (var ping = new Ping())
                {
                    // The target host comes from the PING_ADDRESS environment variable when that
                    // variable exists. Only a missing variable falls back to the built-in host.
                    var address = Environment.GetEnvironmentVariable("PING_ADDRESS") ?? "8.8.8.8";
                    var buffer = new byte[32];
                    // The 32-byte payload and the 1000 ms timeout bound the call. An unreachable
                    // host costs about one second and then gives a non-success status.
                    var timeout = 1000;
                    var pingOptions = new PingOptions();
                    var reply = ping.Send(address, timeout, buffer, pingOptions);
                    // Any status other than Success, for example TimedOut, yields false.
                    return reply.Status == IPStatus.Success;
                }
            }
            catch (Exception)
            {
                // Send throws when, for instance, the host name cannot be resolved. That case is
                // reported as no connectivity instead of being propagated.
                return false;
            }
        }

        /// <summary>
        /// Stores the credentials, region and optional log folder that every DynamoDB method reads,
        /// so it must be called before any of them. The region text is compared with Ohio ignoring
        /// case: ohio or OHIO selects USEast2, while any other text, null included, selects
        /// USWest2. The Optional attribute lets callers omit pLogFilePath.
        /// </summary>
        public static void DllSetAWSCredentials(
            [MarshalAs(UnmanagedType.LPWStr)] string pAccessKeyID,
            [MarshalAs(UnmanagedType.LPWStr)] string pSecretAccessKey, 
            [MarshalAs(UnmanagedType.LPWStr)] string pRegion, 
            [Optional][MarshalAs(UnmanagedType.LPWStr)] string pLogFilePath)
        {
            AccessKeyID = pAccessKeyID;
            SecretAccessKey = pSecretAccessKey;
            // A null or empty pLogFilePath keeps the folder from an earlier call. To redirect the
            // logs, pass a different folder.
            if (!string.IsNullOrEmpty(pLogFilePath)) 
                LogFilePath = pLogFilePath;
            // Ohio / US-East-2
            // Oregon / US-West-2
            if (string.Equals(pRegion, "Ohio", StringComparison.CurrentCultureIgnoreCase)) 
                Region = RegionEndpoint.USEast2;
            else
                Region = RegionEndpoint.USWest2;
        }

        /// <summary>
        /// Returns true when the Licenses item for pRegCode has an SAExpiration on or after today's
        /// local date. Every other outcome yields false: empty credentials, no matching item, a
        /// missing SAExpiration attribute, unparsable date text, or a caught service error, which
        /// is logged.
        /// </summary>
        public static bool DllCheckSoftwareAssurance(
            [MarshalAs(UnmanagedType.LPWStr)] string pRegCode)
        {
            // Empty-string credentials are rejected before any client is built, so no request is
            // sent.
            if("" == AccessKeyID || "" == SecretAccessKey)
                return false;
            try
            {
                // A new client is built and disposed on each call, reading the static credentials
                // and region at this point. A later DllSetAWSCredentials therefore affects only
                // later calls.
                using (var client = new AmazonDynamoDBClient(AccessKeyID, SecretAccessKey, Region))
                {
                    // The Query uses an equality condition on RegistrationCode. Only the first
                    // returned item is examined.
                    QueryRequest request = new QueryRequest
                    {
                        TableName = "Licenses",
                        KeyConditionExpression = "RegistrationCode = :RegCode",
                        ExpressionAttributeValues = 
                            new Dictionary<string, AttributeValue>() { { ":RegCode", new AttributeValue { S = pRegCode } } }
                    };

                    var response = client.Query(request);
                    // FirstOrDefault yields null for an empty Items list. That is how an unknown
                    // registration code reaches the final return false.
                    var item = response.Items.FirstOrDefault();
                    if (item != null)
                    {
                        // Indexing an attribute the item lacks throws KeyNotFoundException. The
                        // catch below logs it, and the method returns false.
                        var dateString = item["SAExpiration"].S;
                        // TryParse uses the current culture. Text it cannot parse falls through to
                        // return false and writes no log entry.
                        if (DateTime.TryParse(dateString, out var saExpDate))
                        {
                            // The parsed date is midnight of its day, and DateTime.Now.Date is
                            // midnight today. So an SAExpiration equal to today's date passes, and
                            // a date one day earlier compares as less and returns false.
                            return (saExpDate >= DateTime.Now.Date);
                        }

                    }
                }
            }
            catch (Exception e)
            {
                // Only e.Message is recorded, not the exception type or stack trace. With no log
                // folder set, the error leaves no trace.
                if(LogFilePath != null)
                    File.AppendAllText(Path.Combine(LogFilePath, "AwsErrors.log"), e.Message);
            }

            // Reached when no item matches, when the date cannot be parsed, or after a caught
            // exception.
            return false;
        }

        /// <summary>
        /// Loads one registration by code and returns it as JSON with dates written as yyyy-MM-dd,
        /// adding CompanyName and EncryptData from the Company table. With empty credentials it
        /// returns the plain text No key. When the code is unknown or a read fails, it returns the
        /// JSON of a newly constructed RegistrationModel instead of an error.
        /// </summary>
        [return: MarshalAs(UnmanagedType.LPWStr)]
        public static string DllRegistrationLoad([MarshalAs(UnmanagedType.LPWStr)] string regCode)
        {
            // This sentinel is plain text, not JSON, so callers must test for it before parsing
            // the result.
            if (AccessKeyID == "" || SecretAccessKey == "")
                return "No key";

            // Starts as a default model, so a missing item or a failed query still serializes to a
            // JSON object.
            var rModel = new RegistrationModel();
            // The client is built outside both try blocks. An exception from its constructor
            // therefore propagates to the caller instead of being logged.
            using (var client = new AmazonDynamoDBClient(AccessKeyID, SecretAccessKey, Region))
            {
                try
                {
                    // Same RegistrationCode equality Query as DllCheckSoftwareAssurance, using the
                    // first item only.
                    var request = new QueryRequest
                    {
                        TableName = "Licenses",
                        KeyConditionExpression = "RegistrationCode = :RegCode",
                        ExpressionAttributeValues = 
                            new Dictionary<string, AttributeValue>() { { ":RegCode", new AttributeValue { S = regCode } } }
                    };

                    var response = client.Query(request);
                    var item = response.Items.FirstOrDefault();
                    if (item != null)
                    {
                        // The initializer finishes building the new object before it is assigned
                        // to rModel. If any attribute is missing or any DateTime.Parse fails,
                        // rModel keeps the default model from above. Numbers go through
                        // StringToInt, so an attribute holding no N value reads as 0, and an unset
                        // BOOL reads as false.
                        rModel = new RegistrationModel()
                        {
                            RegistrationCode = item["RegistrationCode"].S,
                            CompanyID = item["CompanyID"].S,
                            FirstName = item["FirstName"].S,
                            MiddleName = item["MiddleName"].S,
                            LastName = item["LastName"].S,
                            InstancesAllowed = StringToInt(item["InstancesAllowed"].N),
                            RegistrationType = StringToInt(item["RegistrationType"].N),
                            RenewalType = StringToInt(item["RenewalType"].N),
                            Restricted = item["Restricted"].BOOL ?? false,
                            ISNOrderRequired = item["ISNOrderRequired"].BOOL ?? false,
     
                            Owner = item["Owner"].BOOL ?? false,
                            Expires = item["Expires"].BOOL ?? false,
                            ExpirationDate = DateTime.Parse(item["ExpirationDate"].S),
                            EncryptionKey = item["EncryptionKey"].S,
                            LastAccess = DateTime.Parse(item["LastAccess"].S),
                            SAExpiration = DateTime.Parse(item["SAExpiration"].S),
                            SARenewalRate = item["SARenewalRate"].S,
                            AscentVersion = item["AscentVersion"].S
                        };
                    }

                }
                catch (Exception e)
                {
                    if(LogFilePath != null)
                        File.AppendAllText(Path.Combine(LogFilePath, "AwsErrors.log"), e.Message);
                }

                // This second query reuses the same client. It is skipped only when CompanyID is
                // exactly the empty string.
                if (rModel.CompanyID != "")
                {
                    try
                    {
                        // Looks up the Company row whose CompanyID key equals the license's
                        // CompanyID, using the first item returned.
                        var request = new QueryRequest
                        {
                            TableName = "Company",
                            KeyConditionExpression = "CompanyID = :CompanyID",
                            ExpressionAttributeValues =
                                new Dictionary<string, AttributeValue>()
                                    { { ":CompanyID", new AttributeValue { S = rModel.CompanyID } } }
                        };

                        var response = client.Query(request);
                        var item = response.Items.FirstOrDefault();
                        if (item != null)
                        {
                            // The two fields are set in separate statements, so a missing Name
                            // attribute throws before either is set. The catch then leaves both at
                            // their defaults.
                            rModel.CompanyName = item["Name"].S;
                            rModel.EncryptData = item["EncryptData"].BOOL ?? false;
                        }
                    }
                    catch (Exception e)
                    {
                        if(LogFilePath != null)
                            File.AppendAllText(Path.Combine(LogFilePath, "AwsErrors.log"), e.Message);
                    }
                }
            }

            // The response log is indented and uses Json.NET's default date format, so its dates
            // differ in form from the yyyy-MM-dd dates in the returned text.
            if(LogFilePath != null)
                File.AppendAllText(Path.Combine(LogFilePath, "AwsResponses.log"), JsonConvert.SerializeObject(rModel, Formatting.Indented));

            // DateFormatString applies to every DateTime in the model, so the returned JSON drops
            // the time of day from ExpirationDate, LastAccess and SAExpiration alike.
            var settings = new JsonSerializerSettings
            {
                DateFormatString = "yyyy-MM-dd"
            };

            // The returned text is marshaled back to the caller as a UTF-16 string.
            return JsonConvert.SerializeObject(rModel, settings);
        }

        /// <summary>
        /// Returns every Licenses item as a JSON RegistrationListModel, each entry given its
        /// company's name and EncryptData flag from a scan of the Company table. Unlike
        /// DllRegistrationLoad, it makes no credential check before building the client.
        /// </summary>
        [return: MarshalAs(UnmanagedType.LPWStr)]
        public static string DllRegistrationLoadAll()
        {
            var rList = new RegistrationListModel();
            var rcList = new RegistrationCompanyListModel();
            
            using (var client = new AmazonDynamoDBClient(AccessKeyID, SecretAccessKey, Region))
            {
                try
                {
                    // An unfiltered Scan returns items in no key order, so the output order is
                    // whatever the service returns.
                    var request = new ScanRequest
                    {
                        TableName = "Licenses"
                    };

                    var response = client.Scan(request);
                    // The array is sized from the response count, and index++ fills the slots in
                    // the order Items lists them.
                    rList.Items = new RegistrationModel[response.Items.Count];
                    var index = 0;
                    foreach (var item in response.Items)
                    {
                        // Same field mapping as DllRegistrationLoad. Numbers go through
                        // StringToInt and unset BOOLs read as false. A missing attribute or
                        // unparsable date throws into the catch below.
                        rList.Items[index++] = new RegistrationModel()
                        {
                            RegistrationCode = item["RegistrationCode"].S,
                            CompanyID = item["CompanyID"].S,
                            FirstName = item["FirstName"].S,
                            MiddleName = item["MiddleName"].S,
                            LastName = item["LastName"].S,
                            InstancesAllowed = StringToInt(item["InstancesAllowed"].N),
                            RegistrationType = StringToInt(item["RegistrationType"].N),
                            RenewalType = StringToInt(item["RenewalType"].N),
                            Restricted = item["Restricted"].BOOL ?? false,
                            ISNOrderRequired = item["ISNOrderRequired"].BOOL ?? false,
                            Owner = item["Owner"].BOOL ?? false,
                            Expires = item["Expires"].BOOL ?? false,
                            ExpirationDate = DateTime.Parse(item["ExpirationDate"].S),
                            EncryptionKey = item["EncryptionKey"].S,
                            LastAccess = DateTime.Parse(item["LastAccess"].S),
                            SAExpiration = DateTime.Parse(item["SAExpiration"].S),
                            SARenewalRate = item["SARenewalRate"].S, 
                            AscentVersion = item["AscentVersion"].S
                        };
                    }
                }
                catch (Exception e)
                {
                    if(LogFilePath != null)
                        File.AppendAllText(Path.Combine(LogFilePath, "AwsErrors.log"), e.Message);
                }

                try
                {
                    // The Company table is scanned once, so the join below runs in memory instead
                    // of sending one query per license.
                    var request = new ScanRequest
                    {
                        TableName = "Company"
                    };

                    var response = client.Scan(request);
                    rcList.Items = new RegistrationCompanyModel[response.Items.Count];
                    var index = 0;
                    foreach (var item in response.Items)
                    {
                        // Only CompanyID, Name and EncryptData are read from each Company item.
                        // Any of them missing throws into the catch below.
                        rcList.Items[index++] = new RegistrationCompanyModel()
                        {
                            CompanyID = item["CompanyID"].S,
                            Name = item["Name"].S,
                            EncryptData = item["EncryptData"].BOOL ?? false
                        };
                    }
                }
                catch (Exception e)
                {
                    if(LogFilePath != null)
                        File.AppendAllText(Path.Combine(LogFilePath, "AwsErrors.log"), e.Message);
                }

                // In-memory join: for each license with a non-empty CompanyID, the company array
                // is searched from the start, so the cost grows with licenses times companies. For
                // example, 200 licenses and 50 companies need at most 10,000 comparisons.
                for (var i = 0; i < rList.Items.Length; i++)
                {
                    RegistrationModel rModel = rList.Items[i];
                    if (rModel.CompanyID != "")
                    {
                        for (var j = 0; j < rcList.Items.Length; j++)
                        {
                            var rcModel = rcList.Items[j];
                            // Matching ignores case, so a license CompanyID of abc joins a company
                            // stored as ABC. The Company Query in DllRegistrationLoad instead
                            // matches the key as stored.
                            if (rcModel.CompanyID.Equals(rModel.CompanyID, StringComparison.OrdinalIgnoreCase))
                            {
                                rModel.CompanyName = rcModel.Name;
                                rModel.EncryptData = rcModel.EncryptData;
                                // The first match wins. A later company whose ID differs only in
                                // case is never used.
                                break;
                            }
                        }
                    }
                }
                
            }
            
            // The indented list is logged before the compact yyyy-MM-dd form is returned.
            if(LogFilePath != null)
                File.AppendAllText(Path.Combine(LogFilePath, "AwsResponses.log"), JsonConvert.SerializeObject(rList, Formatting.Indented));

            var settings = new JsonSerializerSettings
            {
                DateFormatString = "yyyy-MM-dd"
            };

            // Dates in every entry are written as yyyy-MM-dd, as in DllRegistrationLoad.
            return JsonConvert.SerializeObject(rList, settings);
        }

        /// <summary>
        /// Scans Licenses with an optional CompanyID filter and an optional name substring, then
        /// adds company data as DllRegistrationLoadAll does. A null argument means no filter on
        /// that field. An empty string is still sent as a filter value.
        /// </summary>
        [return: MarshalAs(UnmanagedType.LPWStr)]
        public static string DllRegistrationLoadForGrid(
            [MarshalAs(UnmanagedType.LPWStr)] string companyId,
            [MarshalAs(UnmanagedType.LPWStr)] string textMatch)
        {
            var rList = new RegistrationListModel();
            var rcList = new RegistrationCompanyListModel();
            
            using (var client = new AmazonDynamoDBClient(AccessKeyID, SecretAccessKey, Region))
            {
                try
                {
                    ScanRequest request;
                    // Branches are chosen by null checks alone. Both given means company AND a
                    // name match, then companyId only, then textMatch only. Neither given means an
                    // unfiltered scan.
                    if (companyId != null && textMatch != null)
                    {
                        // The service applies FilterExpression after reading items, so the scan
                        // still reads the whole table. The parentheses make the three name tests
                        // one OR group, so an item must match the company and at least one name.
                        request = new ScanRequest
                        {
                            TableName = "Licenses",
                            FilterExpression = "(CompanyID = :companyId) AND (contains(FirstName, :textMatch) OR contains(MiddleName, :textMatch) OR contains(LastName, :textMatch))",
                            ExpressionAttributeValues = new Dictionary<string, AttributeValue>()
                            {
                                { ":companyId", new AttributeValue { S = companyId } },
                                { ":textMatch", new AttributeValue { S = textMatch } }
                            }
                        };
                    }
                    else if (companyId != null)
                    {
                        // Only the CompanyID equality filter applies here. Names are not tested.
                        request = new ScanRequest
                        {
                            TableName = "Licenses",
                            FilterExpression = "CompanyID = :companyId",
                            ExpressionAttributeValues = new Dictionary<string, AttributeValue>()
                            {
                                { ":companyId", new AttributeValue { S = companyId } }
                            }
                        };
                    }
                    else if (textMatch != null)
                    {
                        // The single :textMatch value is reused in all three contains calls.
                        // contains is case-sensitive, so ab matches xaby but not XABY.
                        request = new ScanRequest
                        {
                            TableName = "Licenses",
                            FilterExpression = "contains(FirstName, :textMatch) OR contains(MiddleName, :textMatch) OR contains(LastName, :textMatch)",
                            ExpressionAttributeValues = new Dictionary<string, AttributeValue>()
                            {
                                { ":textMatch", new AttributeValue { S = textMatch } }
                            }
                        };
                    }
                    else
                    {
                        // Neither filter is given, so every Licenses item returned by the scan is
                        // listed.
                        request = new ScanRequest
                        {
                            TableName = "Licenses"
                        };
                    }

                    // Mapping below is identical to DllRegistrationLoadAll's, whichever filter
                    // branch built the request.
                    var response = client.Scan(request);
                    rList.Items = new RegistrationModel[response.Items.Count];
                    var index = 0;
                    foreach (var item in response.Items)
                    {
                        rList.Items[index++] = new RegistrationModel()
                        {
                            RegistrationCode = item["RegistrationCode"].S,
                            CompanyID = item["CompanyID"].S,
                            FirstName = item["FirstName"].S,
                            MiddleName = item["MiddleName"].S,
                            LastName = item["LastName"].S,
                            InstancesAllowed = StringToInt(item["InstancesAllowed"].N),
                            RegistrationType = StringToInt(item["RegistrationType"].N),
                            RenewalType = StringToInt(item["RenewalType"].N),
                            Restricted = item["Restricted"].BOOL ?? false,
                            ISNOrderRequired = item["ISNOrderRequired"].BOOL ?? false,
                            Owner = item["Owner"].BOOL ?? false,
                            Expires = item["Expires"].BOOL ?? false,
                            ExpirationDate = DateTime.Parse(item["ExpirationDate"].S),
                            EncryptionKey = item["EncryptionKey"].S,
                            LastAccess = DateTime.Parse(item["LastAccess"].S),
                            SAExpiration = DateTime.Parse(item["SAExpiration"].S),
                            SARenewalRate = item["SARenewalRate"].S, 
                            AscentVersion = item["AscentVersion"].S
                        };
                    }
                }
                catch (Exception e)
                {
                    if(LogFilePath != null)
                        File.AppendAllText(Path.Combine(LogFilePath, "AwsErrors.log"), e.Message);
                }

                try
                {
                    var request = new ScanRequest
                    {
                        TableName = "Company"
                    };

                    var response = client.Scan(request);
                    rcList.Items = new RegistrationCompanyModel[response.Items.Count];
                    var index = 0;
                    foreach (var item in response.Items)
                    {
                        rcList.Items[index++] = new RegistrationCompanyModel()
                        {
                            CompanyID = item["CompanyID"].S,
                            Name = item["Name"].S,
                            EncryptData = item["EncryptData"].BOOL ?? false
                        };
                    }
                }
                catch (Exception e)
                {
                    if(LogFilePath != null)
                        File.AppendAllText(Path.Combine(LogFilePath, "AwsErrors.log"), e.Message);
                }

                // Same case-insensitive, first-match join as DllRegistrationLoadAll, searched
                // against the full Company scan rather than only the filtered company.
                for (var i = 0; i < rList.Items.Length; i++)
                {
                    RegistrationModel rModel = rList.Items[i];
                    if (rModel.CompanyID != "")
                    {
                        for (var j = 0; j < rcList.Items.Length; j++)
                        {
                            var rcModel = rcList.Items[j];
                            if (rcModel.CompanyID.Equals(rModel.CompanyID, StringComparison.OrdinalIgnoreCase))
                            {
                                rModel.CompanyName = rcModel.Name;
                                rModel.EncryptData = rcModel.EncryptData;
                                break;
                            }
                        }
                    }
                }
                
            }
            
            if(LogFilePath != null)
                File.AppendAllText(Path.Combine(LogFilePath, "AwsResponses.log"), JsonConvert.SerializeObject(rList, Formatting.Indented));

            var settings = new JsonSerializerSettings
            {
                DateFormatString = "yyyy-MM-dd"
            };

            // Returns the filtered list with yyyy-MM-dd dates, the same shape as
            // DllRegistrationLoadAll.
            return JsonConvert.SerializeObject(rList, settings);
        }

        /// <summary>
        /// Writes a whole Licenses item from RegistrationModel JSON and returns true once PutItem
        /// succeeds. Empty text fields become a single space through DefaultIfNullOrEmpty. Numbers
        /// are stored as N text and dates as yyyy-MM-dd strings, which the load methods read back
        /// with DateTime.Parse.
        /// </summary>
        public static bool DllRegistrationInsert([MarshalAs(UnmanagedType.LPWStr)] string instanceJson)
        {
            if (AccessKeyID == "" || SecretAccessKey == "")
                return false;
            // Deserialization runs before the try block. Malformed JSON therefore throws to the
            // caller instead of being logged and returning false.
            var regModel = JsonConvert.DeserializeObject<RegistrationModel>(instanceJson);
            try
            {
                using (var client = new AmazonDynamoDBClient(AccessKeyID, SecretAccessKey, Region))
                {
                    // RegistrationCode, the item key, is sent exactly as deserialized. Every other
                    // text field passes through DefaultIfNullOrEmpty, so none is stored empty.
                    var item = new Dictionary<string, AttributeValue>
                    {
                        ["RegistrationCode"] = new AttributeValue { S = regModel.RegistrationCode },
                        ["CompanyID"] = new AttributeValue { S = DefaultIfNullOrEmpty(regModel.CompanyID) },
                        ["FirstName"] = new AttributeValue { S = DefaultIfNullOrEmpty(regModel.FirstName) },
                        ["MiddleName"] = new AttributeValue { S = DefaultIfNullOrEmpty(regModel.MiddleName) },
                        ["LastName"] = new AttributeValue { S = DefaultIfNullOrEmpty(regModel.LastName) },
                        ["InstancesAllowed"] = new AttributeValue { N = regModel.InstancesAllowed.ToString() },
                        ["RegistrationType"] = new AttributeValue { N = regModel.RegistrationType.ToString() },
                        ["RenewalType"] = new AttributeValue { N = regModel.RenewalType.ToString() },
                        ["Restricted"] = new AttributeValue { BOOL = regModel.Restricted },
                        ["ISNOrderRequired"] = new AttributeValue { BOOL = regModel.ISNOrderRequired },
     
                        ["Owner"] = new AttributeValue { BOOL = regModel.Owner },
                        ["Expires"] = new AttributeValue { BOOL = regModel.Expires },
                        ["ExpirationDate"] = new AttributeValue { S = regModel.ExpirationDate.ToString("yyyy-MM-dd") },
                        ["EncryptionKey"] = new AttributeValue { S = DefaultIfNullOrEmpty(regModel.EncryptionKey) },
                        ["LastAccess"] = new AttributeValue { S = regModel.LastAccess.ToString("yyyy-MM-dd") },
                        ["SAExpiration"] = new AttributeValue { S = regModel.SAExpiration.ToString("yyyy-MM-dd") },
                        ["SARenewalRate"] = new AttributeValue { S = DefaultIfNullOrEmpty(regModel.SARenewalRate) },
                        ["AscentVersion"] = new AttributeValue { S = DefaultIfNullOrEmpty(regModel.AscentVersion) }
                    };

                    PutItemRequest request = new PutItemRequest
                    {
                        TableName = "Licenses",
                        Item = item
                    };

                    // PutItem replaces any existing item with the same RegistrationCode in full.
                    // Attributes not listed above are dropped from that item.
                    PutItemResponse response = client.PutItem(request);
                    if(LogFilePath != null)
                        File.AppendAllText(Path.Combine(LogFilePath, "AwsResponses.log"), JsonConvert.SerializeObject(response, Formatting.Indented));
                    // True means the service accepted the write. The logged response is the only
                    // record of what it returned.
                    return true;
                }
            }
            catch (Exception e)
            {
                if(LogFilePath != null)
                    File.AppendAllText(Path.Combine(LogFilePath, "AwsErrors.log"), e.Message);
            }

            // Reached only after a caught exception from building the item, the client or the
            // request.
            return false;
        }

        /// <summary>
        /// Sets every non-key attribute of the Licenses item named by the JSON's RegistrationCode
        /// and returns true on success. Conversions match DllRegistrationInsert, so both methods
        /// store the same attribute set.
        /// </summary>
        public static bool DllRegistrationUpdate([MarshalAs(UnmanagedType.LPWStr)] string registrationJson)
        {
            if (AccessKeyID == "" || SecretAccessKey == "")
                return false;
            // As in the insert, malformed JSON throws from here to the caller rather than reaching
            // the catch.
            var regModel = JsonConvert.DeserializeObject<RegistrationModel>(registrationJson);
            try
            {
                using (var client = new AmazonDynamoDBClient(AccessKeyID, SecretAccessKey, Region))
                {
                    // Every entry uses AttributeAction.PUT, which sets the value whether or not
                    // the attribute exists. The key attribute is left out because UpdateItem
                    // addresses the item through Key.
                    var item = new Dictionary<string, AttributeValueUpdate>
                    {                        
                        { "CompanyID", new AttributeValueUpdate
                            { 
                                Action = AttributeAction.PUT,
                                Value = new AttributeValue { S = DefaultIfNullOrEmpty(regModel.CompanyID) }
                            } 
                        },
                        { "FirstName", new AttributeValueUpdate
                            { 
                                Action = AttributeAction.PUT,
                                Value = new AttributeValue { S = DefaultIfNullOrEmpty(regModel.FirstName) }
                            } 
                        },
                        { "MiddleName", new AttributeValueUpdate
                            { 
                                Action = AttributeAction.PUT,
                                Value = new AttributeValue { S = DefaultIfNullOrEmpty(regModel.MiddleName) }
                            } 
                        },
                        { "LastName", new AttributeValueUpdate
                            { 
                                Action = AttributeAction.PUT,
                                Value = new AttributeValue { S = DefaultIfNullOrEmpty(regModel.LastName) }
                            } 
                        },
                        { "InstancesAllowed", new AttributeValueUpdate
                            { 
                                Action = AttributeAction.PUT,
                                Value = new AttributeValue { N = regModel.InstancesAllowed.ToString() }
                            } 
                        },
                        { "RegistrationType", new AttributeValueUpdate
                            { 
                                Action = AttributeAction.PUT,
                                Value = new AttributeValue { N = regModel.RegistrationType.ToString() }
                            } 
                        },
                        { "RenewalType", new AttributeValueUpdate
                            { 
                                Action = AttributeAction.PUT,
                                Value = new AttributeValue { N = regModel.RenewalType.ToString() }
                            } 
                        },
                        { "Restricted", new AttributeValueUpdate
                            { 
                                Action = AttributeAction.PUT,
                                Value = new AttributeValue { BOOL = regModel.Restricted }
                            } 
                        },
                        { "ISNOrderRequired", new AttributeValueUpdate
                            { 
                                Action = AttributeAction.PUT,
                                Value = new AttributeValue { BOOL = regModel.ISNOrderRequired }
                            } 
                        },
                        { "Owner", new AttributeValueUpdate
                            { 
                                Action = AttributeAction.PUT,
                                Value = new AttributeValue { BOOL = regModel.Owner }
                            } 
                        },
                        { "Expires", new AttributeValueUpdate
                            { 
                                Action = AttributeAction.PUT,
                                Value = new AttributeValue { BOOL = regModel.Expires }
                            } 
                        },
                        { "ExpirationDate", new AttributeValueUpdate
                            { 
                                Action = AttributeAction.PUT,
                                Value = new AttributeValue { S = regModel.ExpirationDate.ToString("yyyy-MM-dd") }
                            } 
                        },
                        { "EncryptionKey", new AttributeValueUpdate
                            { 
                                Action = AttributeAction.PUT,
                                Value = new AttributeValue { S = DefaultIfNullOrEmpty(regModel.EncryptionKey) }
                            } 
                        },
                        { "LastAccess", new AttributeValueUpdate
                            { 
                                Action = AttributeAction.PUT,
                                Value = new AttributeValue { S = regModel.LastAccess.ToString("yyyy-MM-dd") }
                            } 
                        },
                        { "SAExpiration", new AttributeValueUpdate
                            { 
                                Action = AttributeAction.PUT,
                                Value = new AttributeValue { S = regModel.SAExpiration.ToString("yyyy-MM-dd") }
                            } 
                        },
                        { "SARenewalRate", new AttributeValueUpdate
                            { 
                                Action = AttributeAction.PUT,
                                Value = new AttributeValue { S = DefaultIfNullOrEmpty(regModel.SARenewalRate) }
                            } 
                        },
                        { "AscentVersion", new AttributeValueUpdate
                            { 
                                Action = AttributeAction.PUT,
                                Value = new AttributeValue { S = DefaultIfNullOrEmpty(regModel.AscentVersion) }
                            } 
                        },
                    };

                    // The key value is used as deserialized, without DefaultIfNullOrEmpty.
                    var key = new Dictionary<string, AttributeValue>
                    {                        
                        { "RegistrationCode",  new AttributeValue { S = regModel.RegistrationCode } }
                    };
                    
                    // UpdateItem without a condition creates the item when no item has this key.
                    // An update for an unknown code therefore acts like an insert of these
                    // attributes.
                    var request = new UpdateItemRequest
                    {
                        TableName = "Licenses",
                        Key = key,
                        AttributeUpdates = item
                    };

                    // The response is logged only when a log folder is set.
                    var response = client.UpdateItem(request);
                    if(LogFilePath != null)
                        File.AppendAllText(Path.Combine(LogFilePath, "AwsResponses.log"), JsonConvert.SerializeObject(response, Formatting.Indented));
                    return true;
                }
            }
            catch (Exception e)
            {
                if(LogFilePath != null)
                    File.AppendAllText(Path.Combine(LogFilePath, "AwsErrors.log"), e.Message);
            }

            return false;
        }

        /// <summary>
        /// Deletes the Licenses item keyed by regCode and returns true when the request succeeds.
        /// Empty credentials or a null code skip the request and return false. Instances items
        /// carrying this code are left in place.
        /// </summary>
        public static bool DllRegistrationDelete([MarshalAs(UnmanagedType.LPWStr)] string regCode)
        {
            if(AccessKeyID != "" && SecretAccessKey != "" && regCode != null)
            {
                try
                {
                    using (var client = new AmazonDynamoDBClient(AccessKeyID, SecretAccessKey, Region))
                    {
                        var key = new Dictionary<string, AttributeValue>
                        {
                            ["RegistrationCode"] = new AttributeValue {S = regCode }
                        };

                        DeleteItemRequest request = new DeleteItemRequest
                        {
                            TableName = "Licenses",
                            Key = key
                        };

                        // DeleteItem succeeds even when no item had that key, so true does not
                        // prove that a registration existed.
                        DeleteItemResponse response = client.DeleteItem(request);
                        if(LogFilePath != null)
                            File.AppendAllText(Path.Combine(LogFilePath, "AwsResponses.log"), JsonConvert.SerializeObject(response, Formatting.Indented));
                        return true;
                    }
                }
                catch (Exception e)
                {
                    if(LogFilePath != null)
                        File.AppendAllText(Path.Combine(LogFilePath, "AwsErrors.log"), e.Message);
                }
            }

            return false;
        }


        /// <summary>
        /// Returns the Company item for companyId as JSON RegistrationCompanyModel, or the text No
        /// key when credentials are empty. An unknown ID or a failed query returns the JSON of a
        /// default model.
        /// </summary>
        [return: MarshalAs(UnmanagedType.LPWStr)]
        public static string DllRegistrationCompanyLoad([MarshalAs(UnmanagedType.LPWStr)] string companyId)
        {
            if (AccessKeyID == "" || SecretAccessKey == "")
                return "No key";

            // Default model returned whenever the query finds nothing or throws.
            var rcModel = new RegistrationCompanyModel();

            using (var client = new AmazonDynamoDBClient(AccessKeyID, SecretAccessKey, Region))
            {
                try
                {
                    var request = new QueryRequest
                    {
                        TableName = "Company",
                        KeyConditionExpression = "CompanyID = :CompanyID",
                        ExpressionAttributeValues = 
                            new Dictionary<string, AttributeValue>() { { ":CompanyID", new AttributeValue { S = companyId } } }
                    };

                    var response = client.Query(request);
                    var item = response.Items.FirstOrDefault();
                    if (item != null)
                    {
                        // Only Name and EncryptData are copied. CompanyID is not taken from the
                        // item.
                        rcModel.Name = item["Name"].S;
                        rcModel.EncryptData = item["EncryptData"].BOOL ?? false;
                    }
                }
                catch (Exception e)
                {
                    if(LogFilePath != null)
                        File.AppendAllText(Path.Combine(LogFilePath, "AwsErrors.log"), e.Message);
                }
            }

            if(LogFilePath != null)
                File.AppendAllText(Path.Combine(LogFilePath, "AwsResponses.log"), JsonConvert.SerializeObject(rcModel, Formatting.Indented));

            // Serialized with Json.NET defaults, not the yyyy-MM-dd settings used by the
            // registration loads.
            return JsonConvert.SerializeObject(rcModel);
        }

        /// <summary>
        /// Scans the Company table and returns all companies as JSON RegistrationCompanyListModel,
        /// or null after a logged failure. It makes no credential check.
        /// </summary>
        [return: MarshalAs(UnmanagedType.LPWStr)]
        public static string DllRegistrationCompanyLoadAll()
        {
            using (var client = new AmazonDynamoDBClient(AccessKeyID, SecretAccessKey, Region))
            {
                try
                {
                    var request = new ScanRequest
                    {
                        TableName = "Company"
                    };

                    var response = client.Scan(request);
                    var rcList = new RegistrationCompanyListModel();
                    rcList.Items = new RegistrationCompanyModel[response.Items.Count];
                    var index = 0;
                    foreach (var item in response.Items)
                    {
                        rcList.Items[index++] = new RegistrationCompanyModel()
                        {
                            CompanyID = item["CompanyID"].S,
                            Name = item["Name"].S,
                            EncryptData = item["EncryptData"].BOOL ?? false
                        };
                    }
                    
                    if(LogFilePath != null)
                        File.AppendAllText(Path.Combine(LogFilePath, "AwsResponses.log"), JsonConvert.SerializeObject(rcList, Formatting.Indented));
                    // The success path returns from inside the try, so reaching the end of the
                    // method means the scan or the mapping threw.
                    return JsonConvert.SerializeObject(rcList);
                }
                catch (Exception e)
                {
                    if(LogFilePath != null)
                        File.AppendAllText(Path.Combine(LogFilePath, "AwsErrors.log"), e.Message);
                }
            }

            // A null result reaches a native caller as a null string pointer.
            return null;
        }

        /// <summary>
        /// Puts a Company item built from RegistrationCompanyModel JSON, replacing any existing
        /// item with the same CompanyID. Returns false on empty credentials or a caught failure.
        /// Malformed JSON throws from the deserialize call.
        /// </summary>
        public static bool DllRegistrationCompanyInsert([MarshalAs(UnmanagedType.LPWStr)] string regCoJson)
        {
            if (AccessKeyID == "" || SecretAccessKey == "")
                return false;
            var regCoModel = JsonConvert.DeserializeObject<RegistrationCompanyModel>(regCoJson);
            try
            {
                using (var client = new AmazonDynamoDBClient(AccessKeyID, SecretAccessKey, Region))
                {
                    // Unlike the Licenses insert, the key CompanyID here also passes through
                    // DefaultIfNullOrEmpty, so a missing ID is sent as a single space.
                    var item = new Dictionary<string, AttributeValue>
                    {
                        ["CompanyID"] = new AttributeValue { S = DefaultIfNullOrEmpty(regCoModel.CompanyID) },
                        ["Name"] = new AttributeValue { S = DefaultIfNullOrEmpty(regCoModel.Name) },
                        ["EncryptData"] = new AttributeValue {BOOL = regCoModel.EncryptData}
                    };

                    PutItemRequest request = new PutItemRequest
                    {
                        TableName = "Company",
                        Item = item
                    };

                    // As with the Licenses insert, true means the service accepted the full
                    // replacement.
                    PutItemResponse response = client.PutItem(request);
                    if(LogFilePath != null)
                        File.AppendAllText(Path.Combine(LogFilePath, "AwsResponses.log"), JsonConvert.SerializeObject(response, Formatting.Indented));
                    return true;
                }
            }
            catch (Exception e)
            {
                if(LogFilePath != null)
                    File.AppendAllText(Path.Combine(LogFilePath, "AwsErrors.log"), e.Message);
            }

            return false;
        }

        /// <summary>
        /// Sets Name and EncryptData on the Company item keyed by CompanyID. As with the other
        /// UpdateItem calls, an absent key creates the item.
        /// </summary>
        public static bool DllRegistrationCompanyUpdate([MarshalAs(UnmanagedType.LPWStr)] string regCoJson)
        {
            if (AccessKeyID == "" || SecretAccessKey == "")
                return false;
            var regCoModel = JsonConvert.DeserializeObject<RegistrationCompanyModel>(regCoJson);
            try
            {
                using (var client = new AmazonDynamoDBClient(AccessKeyID, SecretAccessKey, Region))
                {
                    // Both entries use PUT, so the stored values are replaced; a null or empty
                    // Name becomes a single space.
                    var item = new Dictionary<string, AttributeValueUpdate>
                    {                        
                        { "Name", new AttributeValueUpdate
                            { 
                                Action = AttributeAction.PUT,
                                Value = new AttributeValue {S = DefaultIfNullOrEmpty(regCoModel.Name)}
                            } 
                        },                        
                        { "EncryptData", new AttributeValueUpdate
                            { 
                                Action = AttributeAction.PUT,
                                Value = new AttributeValue { BOOL = regCoModel.EncryptData }
                            } 
                        }
                    };

                    // The key is used as deserialized, without DefaultIfNullOrEmpty.
                    var key = new Dictionary<string, AttributeValue>
                    {                        
                        { "CompanyID",  new AttributeValue { S = regCoModel.CompanyID } }
                    };
                    
                    var request = new UpdateItemRequest
                    {
                        TableName = "Company",
                        Key = key,
                        AttributeUpdates = item
                    };

                    var response = client.UpdateItem(request);
                    if(LogFilePath != null)
                        File.AppendAllText(Path.Combine(LogFilePath, "AwsResponses.log"), JsonConvert.SerializeObject(response, Formatting.Indented));
                    return true;
                }
            }
            catch (Exception e)
            {
                if(LogFilePath != null)
                    File.AppendAllText(Path.Combine(LogFilePath, "AwsErrors.log"), e.Message);
            }

            return false;
        }

        /// <summary>
        /// Deletes the Company item for companyId. Licenses items that reference the ID are left
        /// unchanged, so DllRegistrationCompanyUsageCount can be called first where that matters.
        /// </summary>
        public static bool DllRegistrationCompanyDelete([MarshalAs(UnmanagedType.LPWStr)] string companyId)
        {
            if(AccessKeyID != "" && SecretAccessKey != "" && companyId != null)
            {
                try
                {
                    using (var client = new AmazonDynamoDBClient(AccessKeyID, SecretAccessKey, Region))
                    {
                        var key = new Dictionary<string, AttributeValue>
                        {
                            ["CompanyID"] = new AttributeValue {S = companyId}
                        };

                        DeleteItemRequest request = new DeleteItemRequest
                        {
                            TableName = "Company",
                            Key = key
                        };

                        // Succeeds even when no Company item had that key.
                        DeleteItemResponse response = client.DeleteItem(request);
                        if(LogFilePath != null)
                            File.AppendAllText(Path.Combine(LogFilePath, "AwsResponses.log"), JsonConvert.SerializeObject(response, Formatting.Indented));
                        return true;
                    }
                }
                catch (Exception e)
                {
                    if(LogFilePath != null)
                        File.AppendAllText(Path.Combine(LogFilePath, "AwsErrors.log"), e.Message);
                }
            }

            return false;
        }

        /// <summary>
        /// Counts Licenses items whose CompanyID equals companyId by querying the CompanyID-index
        /// secondary index with Select COUNT, so the service counts the items without returning
        /// them. Returns -1 after a logged failure and 0 when the response carries no count.
        /// </summary>
        public static int DllRegistrationCompanyUsageCount([MarshalAs(UnmanagedType.LPWStr)] string companyId)
        {
            using (var client = new AmazonDynamoDBClient(AccessKeyID, SecretAccessKey, Region))
            {
                try
                {
                    var request = new QueryRequest
                    {
                        TableName = "Licenses",
                        IndexName = "CompanyID-index",
                        Select = Select.COUNT,
                        KeyConditionExpression = "CompanyID = :companyID",
                        ExpressionAttributeValues = new Dictionary<string, AttributeValue>
                        {
                            { ":companyID", new AttributeValue() { S = companyId } }
                        }
                    };

                    var response = client.Query(request);
                    if(LogFilePath != null)
                        File.AppendAllText(Path.Combine(LogFilePath, "AwsResponses.log"), JsonConvert.SerializeObject(response, Formatting.Indented));
                    // Count is nullable in the SDK response model, and a null count is treated as
                    // zero.
                    return response.Count ?? 0;
                }
                catch (Exception e)
                {
                    if(LogFilePath != null)
                        File.AppendAllText(Path.Combine(LogFilePath, "AwsErrors.log"), e.Message);
                    // -1 keeps a failure distinct from a real count of zero. The client
                    // constructor sits outside this try, so its failures propagate instead.
                    return -1;
                }
            }
        }
        
        /// <summary>
        /// Fetches one TemplateStore item by its Id key and returns it as JSON TemplateStoreModel.
        /// Returns null when no item matches or a read fails.
        /// </summary>
        [return: MarshalAs(UnmanagedType.LPWStr)]
        public static string DllTemplateStoreLoad([MarshalAs(UnmanagedType.LPWStr)] string name)
        {
            using (var client = new AmazonDynamoDBClient(AccessKeyID, SecretAccessKey, Region))
            {
                try
                {
                    // The placeholder is called :Name but binds the Id key attribute, matching how
                    // the model's Name is filled from Id below.
                    var request = new QueryRequest
                    {
                        TableName = "TemplateStore",
                        KeyConditionExpression = "Id = :Name",
                        ExpressionAttributeValues = 
                            new Dictionary<string, AttributeValue>() { { ":Name", new AttributeValue { S = name } } }
                    };

                    var response = client.Query(request);
                    var item = response.Items.FirstOrDefault();
                    if (item != null)
                    {
                        // All six attributes are required. A missing one throws and is logged, and
                        // the method then returns null.
                        var model = new TemplateStoreModel()
                        {
                            Name = item["Id"].S,
                            Version = item["Version"].S, 
                            Description = item["Description"].S,
                            SamplePdf = item["SamplePdf"].S,
                            TemplateFile = item["TemplateFile"].S,
                            Thumbnail = item["Thumbnail"].S,
                        };
                    
                        if(LogFilePath != null)
                            File.AppendAllText(Path.Combine(LogFilePath, "AwsResponses.log"), JsonConvert.SerializeObject(model, Formatting.Indented));
                        // Serialized with Json.NET defaults, and returned only on the found-item
                        // path.
                        return JsonConvert.SerializeObject(model);
                    }
                }
                catch (Exception e)
                {
                    if(LogFilePath != null)
                        File.AppendAllText(Path.Combine(LogFilePath, "AwsErrors.log"), e.Message);
                }
            }

            // Reached both for an unknown Id and after a logged error, so the result alone does
            // not tell the two apart.
            return null;
        }
        
        /// <summary>
        /// Scans the TemplateStore table and returns every item as JSON TemplateStoreListModel, or
        /// null after a logged failure. Each item needs the same six attributes as
        /// DllTemplateStoreLoad.
        /// </summary>
        [return: MarshalAs(UnmanagedType.LPWStr)]
        public static string DllTemplateStoreLoadAll()
        {
            using (var client = new AmazonDynamoDBClient(AccessKeyID, SecretAccessKey, Region))
            {
                try
                {
                    var request = new ScanRequest
                    {
                        TableName = "TemplateStore"
                    };

                    var response = client.Scan(request);
                    var tsList = new TemplateStoreListModel();
                    tsList.Items = new TemplateStoreModel[response.Items.Count];
                    var index = 0;
                    foreach (var item in response.Items)
                    {
                        tsList.Items[index++] = new TemplateStoreModel()
                        {
                            Name = item["Id"].S,
                            Version = item["Version"].S, 
                            Description = item["Description"].S,
                            SamplePdf = item["SamplePdf"].S,
                            TemplateFile = item["TemplateFile"].S,
                            Thumbnail = item["Thumbnail"].S
                        };
                    }
                    
                    if(LogFilePath != null)
                        File.AppendAllText(Path.Combine(LogFilePath, "AwsResponses.log"), JsonConvert.SerializeObject(tsList, Formatting.Indented));
                    return JsonConvert.SerializeObject(tsList);
                }
                catch (Exception e)
                {
                    if(LogFilePath != null)
                        File.AppendAllText(Path.Combine(LogFilePath, "AwsErrors.log"), e.Message);
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the Instances items whose RegistrationCode equals regCode as JSON
        /// InstanceListModel, or null after a logged failure. An unmatched code yields a list with
        /// zero items.
        /// </summary>
        [return: MarshalAs(UnmanagedType.LPWStr)]
        public static string DllInstancesLoadAll([MarshalAs(UnmanagedType.LPWStr)] string regCode)
        {
            using (var client = new AmazonDynamoDBClient(AccessKeyID, SecretAccessKey, Region))
            {
                try
                {
                    // This is a Scan of the RegistrationCode-index index with a filter, not a
                    // Query. The service reads the index and then drops the items that do not
                    // match.
                    var request = new ScanRequest
                    {
                        TableName = "Instances",
                        IndexName = "RegistrationCode-index",
                        FilterExpression = "RegistrationCode = :RegCode",
                        ExpressionAttributeValues = new Dictionary<string, AttributeValue>()
                        {
                            {":RegCode", new AttributeValue{S = regCode }}
                        }
                    };

                    var response = client.Scan(request);
                    var instListModel = new InstanceListModel();
                    instListModel.Items = new InstanceModel[response.Items.Count];
                    var index = 0;
                    foreach (var item in response.Items)
                    {
                        // Every item must carry all five attributes. A missing one throws into the
                        // catch, and the method returns null.
                        instListModel.Items[index++] = new InstanceModel()
                        {
                            ID = item["ID"].S,
                            MacAddress = item["MacAddress"].S,
                            RegistrationCode = item["RegistrationCode"].S,
                            ComputerName = item["ComputerName"].S, 
                            MachineID = item["MachineID"].S
                        };
                    }
                    
                    if(LogFilePath != null)
                        File.AppendAllText(Path.Combine(LogFilePath, "AwsResponses.log"), JsonConvert.SerializeObject(instListModel, Formatting.Indented));
                    return JsonConvert.SerializeObject(instListModel);
                }
                catch (Exception e)
                {
                    if(LogFilePath != null)
                        File.AppendAllText(Path.Combine(LogFilePath, "AwsErrors.log"), e.Message);
                }
            }

            return null;
        }

        /// <summary>
        /// Puts an Instances item from InstanceModel JSON, replacing any item with the same ID.
        /// Every field, the ID key included, becomes a single space when null or empty.
        /// </summary>
        public static bool DllInstanceInsert([MarshalAs(UnmanagedType.LPWStr)] string instanceJson)
        {
            if (AccessKeyID == "" || SecretAccessKey == "")
                return false;
            var instModel = JsonConvert.DeserializeObject<InstanceModel>(instanceJson);
            try
            {
                using (var client = new AmazonDynamoDBClient(AccessKeyID, SecretAccessKey, Region))
                {
                    var item = new Dictionary<string, AttributeValue>
                    {
                        ["ID"] = new AttributeValue { S = DefaultIfNullOrEmpty(instModel.ID) },
                        ["MacAddress"] = new AttributeValue { S = DefaultIfNullOrEmpty(instModel.MacAddress) },
                        ["RegistrationCode"] = new AttributeValue { S = DefaultIfNullOrEmpty(instModel.RegistrationCode) },
                        ["ComputerName"] = new AttributeValue { S = DefaultIfNullOrEmpty(instModel.ComputerName) },
                        ["MachineID"] = new AttributeValue { S = DefaultIfNullOrEmpty(instModel.MachineID) }
                    };

                    PutItemRequest request = new PutItemRequest
                    {
                        TableName = "Instances",
                        Item = item
                    };

                    // PutItem overwrites an existing item with this ID completely.
                    PutItemResponse response = client.PutItem(request);
                    if(LogFilePath != null)
                        File.AppendAllText(Path.Combine(LogFilePath, "AwsResponses.log"), JsonConvert.SerializeObject(response, Formatting.Indented));
                    return true;
                }
            }
            catch (Exception e)
            {
                if(LogFilePath != null)
                    File.AppendAllText(Path.Combine(LogFilePath, "AwsErrors.log"), e.Message);
            }

            return false;
        }

        /// <summary>
        /// Sets MacAddress, RegistrationCode, ComputerName and MachineID on the Instances item
        /// keyed by ID, creating the item when the ID is absent. Changing RegistrationCode here
        /// moves the instance to another registration in DllInstancesLoadAll's results.
        /// </summary>
        public static bool DllInstanceUpdate([MarshalAs(UnmanagedType.LPWStr)] string instanceJson)
        {
            if (AccessKeyID == "" || SecretAccessKey == "")
                return false;
            var instModel = JsonConvert.DeserializeObject<InstanceModel>(instanceJson);
            try
            {
                using (var client = new AmazonDynamoDBClient(AccessKeyID, SecretAccessKey, Region))
                {
                    var item = new Dictionary<string, AttributeValueUpdate>
                    {                        
                        { "MacAddress", new AttributeValueUpdate
                            { 
                                Action = AttributeAction.PUT,
                                Value = new AttributeValue { S = DefaultIfNullOrEmpty(instModel.MacAddress) }
                            } 
                        },
                        { "RegistrationCode", new AttributeValueUpdate
                            { 
                                Action = AttributeAction.PUT,
                                Value = new AttributeValue { S = DefaultIfNullOrEmpty(instModel.RegistrationCode) }
                            } 
                        },
                        { "ComputerName", new AttributeValueUpdate
                            { 
                                Action = AttributeAction.PUT,
                                Value = new AttributeValue { S = DefaultIfNullOrEmpty(instModel.ComputerName) }
                            } 
                        },
                        { "MachineID", new AttributeValueUpdate
                            { 
                                Action = AttributeAction.PUT,
                                Value = new AttributeValue { S = DefaultIfNullOrEmpty(instModel.MachineID) }
                            } 
                        }
                    };

                    // The key is used as deserialized, without the single-space default the insert
                    // applies.
                    var key = new Dictionary<string, AttributeValue>
                    {                        
                        { "ID",  new AttributeValue { S = instModel.ID } }
                    };
                    
                    var request = new UpdateItemRequest
                    {
                        TableName = "Instances",
                        Key = key,
                        AttributeUpdates = item
                    };

                    var response = client.UpdateItem(request);
                    if(LogFilePath != null)
                        File.AppendAllText(Path.Combine(LogFilePath, "AwsResponses.log"), JsonConvert.SerializeObject(response, Formatting.Indented));
                    return true;
                }
            }
            catch (Exception e)
            {
                if(LogFilePath != null)
                    File.AppendAllText(Path.Combine(LogFilePath, "AwsErrors.log"), e.Message);
            }

            return false;
        }

        /// <summary>
        /// Deletes the Instances item keyed by id. Empty credentials or a null id skip the request
        /// and return false, and an absent item still returns true.
        /// </summary>
        public static bool DllInstanceDelete([MarshalAs(UnmanagedType.LPWStr)] string id)
        {
            if(AccessKeyID != "" && SecretAccessKey != "" && id != null)
            {
                try
                {
                    using (var client = new AmazonDynamoDBClient(AccessKeyID, SecretAccessKey, Region))
                    {
                        var key = new Dictionary<string, AttributeValue>
                        {
                            ["ID"] = new AttributeValue {S = id }
                        };

                        DeleteItemRequest request = new DeleteItemRequest
                        {
                            TableName = "Instances",
                            Key = key
                        };

                        DeleteItemResponse response = client.DeleteItem(request);
                        if(LogFilePath != null)
                            File.AppendAllText(Path.Combine(LogFilePath, "AwsResponses.log"), JsonConvert.SerializeObject(response, Formatting.Indented));
                        return true;
                    }
                }
                catch (Exception e)
                {
                    if(LogFilePath != null)
                        File.AppendAllText(Path.Combine(LogFilePath, "AwsErrors.log"), e.Message);
                }
            }

            return false;
        }
        
        // Internal methods
        internal static int StringToInt(string s)
        {
            // Converts DynamoDB N text to int. Null, fractional text such as 1.5, or a value
            // outside int range such as 3000000000 all yield 0 instead of throwing, while 42 maps
            // to 42.
            if (int.TryParse(s, out var result))
                return result;
            return 0;
        }

        /// <summary>
        /// Maps null or the empty string to a single space and leaves any other text unchanged.
        /// Values read back therefore hold a space where the caller sent nothing; an empty
        /// MiddleName, for example, returns as one space.
        /// </summary>
        internal static string DefaultIfNullOrEmpty(string s)
        {
            return string.IsNullOrEmpty(s) ? " " : s;
        }

    }
}
