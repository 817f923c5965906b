/*
 * Supplies price strings from a JSON table keyed by platform, then control name, then VIP type.
 * The single instance downloads the table in its constructor and falls back to a built-in copy
 * when the download throws. A lookup downloads again when the stored text is still empty. Lookups
 * return the value as text, or an empty string when any level is missing or the text will not
 * parse.
 */
using Newtonsoft.Json.Linq;
using ZenveTor;
using System;

namespace EasyPay.Utils
{
    public class GetPriceConfigHelper
    {

        private static GetPriceConfigHelper instance;
        private static readonly object lockObject = new object();
        /// <summary>
        /// Double-checked lazy creation: the lock is taken only while no instance exists, so the
        /// constructor, and its download, run once per process.
        /// </summary>
        public static GetPriceConfigHelper Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (lockObject)
                    {
                        if (instance == null)
                        {
                            instance = new GetPriceConfigHelper();
                        }
                    }
                }

                return instance;
            }
        }
        string PriceConfigContent { get; set; }

        public string Url { get { return "http://config.vendor.example/PDFConvert-VipPrice.json"; } }

        private GetPriceConfigHelper()
        {
            // A download that throws switches to the built-in table and is reported; one that
            // returns empty text leaves the content empty, so the next lookup retries.
            try
            {
                this.PriceConfigContent = HttpHelp.GetHtmlContent(Url);
            }
            catch (Exception ex)
            {
                GetPriceErrorThenBaceConfig();
                ZenveTorManager.TrackCustomEventReport("下载价格配置文件失败", "下载价格配置文件失败", "");
                ZenveTorManager.ReportException(ex);
            }
        }


        /// <summary>
        /// Example: ("p", "OldVip", "13") returns content["p"]["OldVip"]["13"] as text. A level
        /// that is missing or not an object gives "", as does a download or parse failure, which is
        /// reported with the content that failed. The retry here does not fall back to the built-in
        /// table.
        /// </summary>
        public string GetPriceByVipType(string Platform, string ControlName, string VipType)
        {
            try
            {
                if (String.IsNullOrEmpty(PriceConfigContent))
                {
                    this.PriceConfigContent = HttpHelp.GetHtmlContent(Url);

                }

                if (JObject.Parse(PriceConfigContent).TryGetValue(Platform, out JToken platformToken))
                {
                    var platformObject = platformToken as JObject;

                    if (platformObject != null && platformObject.TryGetValue(ControlName, out JToken controlToken))
                    {
                        var controlObject = controlToken as JObject;
                        if (controlObject != null && controlObject.TryGetValue(VipType, out JToken priceToken))
                        {
                            return priceToken.ToString();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ZenveTorManager.TrackCustomEventReport("解析价格配置失败", "GetPriceByVipType",PriceConfigContent);
                ZenveTorManager.ReportException(ex);
            }

            return "";

        }

        /// <summary>
        /// Replaces the stored content with a built-in table of the same shape; its values are
        /// strings, so callers parse them.
        /// </summary>
        public void GetPriceErrorThenBaceConfig()
        {
            string priceConfigContent = @"{
	""EvritraIntermodal"": {
		""BenefitVip"": {
			""13"": ""78"",
			""24"": ""78"",
			""3"": ""38"",
			""12"": ""70""
		},
		""Svip"": {
			""13"": ""118"",
			""24"": ""118"",
			""3"": ""48"",
			""12"": ""110""
		},
		""OldVip"": {
			""13"": ""78"",
			""24"": ""78"",
			""3"": ""38"",
			""12"": ""70""
		}
	},
	""QH360SEM"": {
		""OldVip"": {
			""13"": ""88"",
			""24"": ""88"",
			""3"": ""38"",
			""12"": ""80""
		},
		""EnterpriseVip"": {
			""13"": ""298"",
			""24"": ""268"",
			""3"": ""78"",
			""12"": ""198""
		}
	},
""LantanexPDF"": {
		""OldVip"": {
			""13"": ""88"",
			""24"": ""88"",
			""3"": ""38"",
			""12"": ""80""
		},
		""EnterpriseVip"": {
			""13"": ""298"",
			""24"": ""268"",
			""3"": ""78"",
			""12"": ""198""
		}
	},
""BDSEM"": {
		""OldVip"": {
			""13"": ""88"",
			""24"": ""88"",
			""3"": ""38"",
			""12"": ""80""
		},
		""EnterpriseVip"": {
			""13"": ""298"",
			""24"": ""268"",
			""3"": ""78"",
			""12"": ""198""
		}
	}
}";

            this.PriceConfigContent = priceConfigContent;
        }
    }
}
