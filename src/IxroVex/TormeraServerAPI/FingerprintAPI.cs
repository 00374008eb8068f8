/*
 * Sends fingerprint data to the server in two steps. askUpload posts the track description without
 * the fingerprint strings and reports whether the server answered with action upload; uploadData
 * posts the same fields plus fingerprintStart and fingerprintOverall and reports whether the
 * result is accepted. Both call Request and then read flags that the ProcessJSON override sets on
 * that instance. FpUploadData carries the payload, with optional radio, music streaming and
 * converting metadata blocks.
 */
using log4net;
using BelsaTra.Utils;
using System;
using System.Collections.Generic;
using IxroVex.MM;
using System.Security.Cryptography;
using fastJSON;
using jData.media;

namespace IxroVex.TormeraServerAPI
{
    /// <summary>
    /// Callback for reporting whether the server connection is available, along with a session id.
    /// </summary>
    public interface IServerConnectionStatus
    {
        void setServerConnectionAvailable(bool available, string sessionId);
    }    

    /// <summary>
    /// Plain payload whose fields getUploadDataParams copies into the request body under the same
    /// names.
    /// </summary>
    public class FpUploadData
    {
        public string artist { get; set; }
        public string title { get; set; }
        public string codecName { get; set; }
        public string originalCodecName { get; set; }
        public int bitrate { get; set; }
        public int songLength { get; set; }

        public class Radio
        {
            public string streamUID { get; set; }
            public string recordingMode { get; set; }
            public string cutQuality { get; set; }
        }
        public Radio radioMetadata { get; set; }

        public class MusicStreaming
        {
            public string source { get; set; }

            public ResolvingInformation resolvingInformation { get; set; }
        }
        public MusicStreaming musicstreamingMetadata { get; set; }

        /// <summary>
        /// Has no properties; setting it still adds the convertingMetadataData key to the body.
        /// </summary>
        public class ConvertingMetadata
        {
            // currently no props
        }
        public ConvertingMetadata convertingMetadataData { get; set; }

        public string fingerprintStart { get; set; }
        public string fingerprintOverall { get; set; }
    }

    public class FingerprintAPI : TormeraServerBaseAPI
    {
        /// <summary>
        /// Both flags start false and stay false unless the response holds the matching key and
        /// value.
        /// </summary>
        private bool doUpload = false;
        private bool accepted = false;

        /// <summary>
        /// Private, so instances come only from askUpload and uploadData.
        /// </summary>
        private FingerprintAPI(TormeraServerBaseAPI apiBase) : base(apiBase)
        {
        }

        /// <summary>
        /// Metadata blocks are added only when non-null, so absent ones are missing from the body
        /// rather than sent as null; the fingerprint strings are added whenever addDataStreams is
        /// true, even if null.
        /// </summary>
        private static Dictionary<string, object> getUploadDataParams(FpUploadData data, bool addDataStreams)
        {
            var objData = new Dictionary<string, object>();
            objData.Add("artist", data.artist);
            objData.Add("title", data.title); 
            objData.Add("codecName", data.codecName);
            objData.Add("originalCodecName", data.originalCodecName);
            objData.Add("bitrate", data.bitrate);
            objData.Add("songLength", data.songLength);

            if (data.radioMetadata != null)
                objData.Add("radioMetadata", data.radioMetadata);

            if (data.musicstreamingMetadata != null)
                objData.Add("musicstreamingMetadata", data.musicstreamingMetadata);

            if (data.convertingMetadataData != null)
                objData.Add("convertingMetadataData", data.convertingMetadataData);

            if (addDataStreams)
            {
                objData.Add("fingerprintStart", data.fingerprintStart);
                objData.Add("fingerprintOverall", data.fingerprintOverall);
            }
            return objData;
        } // getUploadDataParams

        public static bool askUpload(FpUploadData data)
        {
            // Empty functionality name and no fingerprint strings: this step only asks whether an
            // upload is wanted.
            FingerprintAPI api = new FingerprintAPI(POST("", "fingerprint/requestuploadfp", getUploadDataParams(data, false), false));
            api.Request();
            return api.doUpload;
        }

        public static bool uploadData(FpUploadData data)
        {
            FingerprintAPI api = new FingerprintAPI(POST("", "fingerprint/uploadfp", getUploadDataParams(data, true), false));
            api.Request();
            return api.accepted;
        }

        protected override object ProcessJSON(string jsonString)
        {
            // A response that is not a JSON object fails the cast and leaves both flags unchanged.
            var results = JSON.Instance.Parse(jsonString) as Dictionary<string, object>;
            if(results != null)
            {
                if(results.ContainsKey("action"))
                    doUpload = String.Equals("upload", results["action"] as string);
                if (results.ContainsKey("result"))
                    accepted = String.Equals("accepted", results["result"] as string);

            }
            // Returns null; callers read the flags instead of the result.
            return null;
        }
    }
}
