/*
 * Accessors for hidden strings that callers name but the table in StringDecoder.cs,
 * StringDecoder.CachedText.cs and StringDecoder.LookupString.cs does not define: slots past the
 * table's end (1124..1141, 1164..1166) and slots with no known position in the byte table. The
 * project holds neither their bytes nor their spans, so each reads its own CachedStrings slot
 * alone and never calls DecodeString.
 */
namespace App.Resources
{
    internal partial class StringDecoder
    {
        public static string kQ()
        {
            return CachedStrings[1124];
        }
        public static string kq()
        {
            return CachedStrings[1125];
        }
        public static string kR()
        {
            return CachedStrings[1126];
        }
        public static string kr()
        {
            return CachedStrings[1127];
        }
        public static string kS()
        {
            return CachedStrings[1128];
        }
        public static string ks()
        {
            return CachedStrings[1129];
        }
        public static string kT()
        {
            return CachedStrings[1130];
        }
        public static string kt()
        {
            return CachedStrings[1131];
        }
        public static string kU()
        {
            return CachedStrings[1132];
        }
        public static string ku()
        {
            return CachedStrings[1133];
        }
        public static string kV()
        {
            return CachedStrings[1134];
        }
        public static string kv()
        {
            return CachedStrings[1135];
        }
        public static string kW()
        {
            return CachedStrings[1136];
        }
        public static string kw()
        {
            return CachedStrings[1137];
        }
        public static string kX()
        {
            return CachedStrings[1138];
        }
        public static string kx()
        {
            return CachedStrings[1139];
        }
        public static string kY()
        {
            return CachedStrings[1140];
        }
        public static string ky()
        {
            return CachedStrings[1141];
        }
        public static string GetString1164()
        {
            return CachedStrings[1164];
        }
        public static string GetString1165()
        {
            return CachedStrings[1165];
        }
        public static string GetString1166()
        {
            return CachedStrings[1166];
        }
        public static string AlreadyStarted()
        {
            return CachedStrings[1167];
        }
        public static string CallbackArgumentName()
        {
            return CachedStrings[1168];
        }
        public static string ControlFunctionName()
        {
            return CachedStrings[1169];
        }
        public static string CreateFunctionName()
        {
            return CachedStrings[1170];
        }
        public static string EpollCreateFailed()
        {
            return CachedStrings[1171];
        }
        public static string GetBufferParamName()
        {
            return CachedStrings[1172];
        }
        public static string GetBusyResponse()
        {
            return CachedStrings[1173];
        }
        public static string GetChunkedToken()
        {
            return CachedStrings[1174];
        }
        public static string GetChunkedValue()
        {
            return CachedStrings[1175];
        }
        public static string GetCloseValue()
        {
            return CachedStrings[1176];
        }
        public static string GetConnectionHeader()
        {
            return CachedStrings[1177];
        }
        public static string GetContentLengthHeader()
        {
            return CachedStrings[1178];
        }
        public static string GetDefaultStatusLine()
        {
            return CachedStrings[1179];
        }
        public static string GetDictionaryParamName()
        {
            return CachedStrings[1180];
        }
        public static string GetHttp11Protocol()
        {
            return CachedStrings[1181];
        }
        public static string GetKeepAliveStatusPrefix2()
        {
            return CachedStrings[1182];
        }
        public static string GetKeepAliveStatusPrefix3()
        {
            return CachedStrings[1183];
        }
        public static string GetLengthParamName()
        {
            return CachedStrings[1184];
        }
        public static string GetNegativeLengthMessage()
        {
            return CachedStrings[1185];
        }
        public static string GetNullEntryMessage()
        {
            return CachedStrings[1186];
        }
        public static string GetOffsetParamName()
        {
            return CachedStrings[1187];
        }
        public static string GetPoweredByHeader()
        {
            return CachedStrings[1188];
        }
        public static string GetProductName()
        {
            return CachedStrings[1189];
        }
        public static string GetProductVersion()
        {
            return CachedStrings[1190];
        }
        public static string GetQueueMissingMessage()
        {
            return CachedStrings[1191];
        }
        public static string GetRequestFailedMessage()
        {
            return CachedStrings[1192];
        }
        public static string GetResponseErrorFormat()
        {
            return CachedStrings[1193];
        }
        public static string GetServerBannerFormat()
        {
            return CachedStrings[1194];
        }
        public static string GetServerHeader()
        {
            return CachedStrings[1195];
        }
        public static string GetSessionMismatchFormat()
        {
            return CachedStrings[1196];
        }
        public static string GetStatusHeader()
        {
            return CachedStrings[1197];
        }
        public static string GetStatusHeaderFallback()
        {
            return CachedStrings[1198];
        }
        public static string GetStatusHeaderVariant()
        {
            return CachedStrings[1199];
        }
        public static string GetStatusLinePrefix()
        {
            return CachedStrings[1200];
        }
        public static string GetThreadStartFailedMessage()
        {
            return CachedStrings[1201];
        }
        public static string GetTransferEncodingHeader()
        {
            return CachedStrings[1202];
        }
        public static string LibraryName()
        {
            return CachedStrings[1203];
        }
        public static string LoadFailed()
        {
            return CachedStrings[1204];
        }
        public static string LocalAddressFailed()
        {
            return CachedStrings[1205];
        }
        public static string OpenFilesLabel()
        {
            return CachedStrings[1206];
        }
        public static string PeerAddressFailed()
        {
            return CachedStrings[1207];
        }
        public static string TooManyOpenFiles()
        {
            return CachedStrings[1208];
        }
        public static string WaitFunctionName()
        {
            return CachedStrings[1209];
        }
        public static string AltStreamContentType()
        {
            return CachedStrings[1210];
        }
        public static string AltStreamExtension()
        {
            return CachedStrings[1211];
        }
        public static string CloseValue()
        {
            return CachedStrings[1212];
        }
        public static string CreateDirFailedPrefix()
        {
            return CachedStrings[1213];
        }
        public static string CreateDirFailedSuffix()
        {
            return CachedStrings[1214];
        }
        public static string DefaultText()
        {
            return CachedStrings[1215];
        }
        public static string EmptyFileResponse()
        {
            return CachedStrings[1216];
        }
        public static string EndParam()
        {
            return CachedStrings[1217];
        }
        public static string FileInfoError()
        {
            return CachedStrings[1218];
        }
        public static string FirstArgEnvVar()
        {
            return CachedStrings[1219];
        }
        public static string HeaderReadFailed()
        {
            return CachedStrings[1220];
        }
        public static string KeepAliveValue()
        {
            return CachedStrings[1221];
        }
        public static string MainThreadName()
        {
            return CachedStrings[1222];
        }
        public static string OpenFailedPrefix()
        {
            return CachedStrings[1223];
        }
        public static string OpenFailedSeparator()
        {
            return CachedStrings[1224];
        }
        public static string OpenFilePrefix()
        {
            return CachedStrings[1225];
        }
        public static string OpenFileSuffix()
        {
            return CachedStrings[1226];
        }
        public static string RangeSeparator()
        {
            return CachedStrings[1227];
        }
        public static string RangeUnit()
        {
            return CachedStrings[1228];
        }
        public static string ReadFailed()
        {
            return CachedStrings[1229];
        }
        public static string SecondArgEnvVar()
        {
            return CachedStrings[1230];
        }
        public static string Separator()
        {
            return CachedStrings[1231];
        }
        public static string StartParam()
        {
            return CachedStrings[1232];
        }
        public static string StartTimeEnvVar()
        {
            return CachedStrings[1233];
        }
        public static string StatFailedFormat()
        {
            return CachedStrings[1234];
        }
        public static string StreamContentType()
        {
            return CachedStrings[1235];
        }
        public static string StreamExtension()
        {
            return CachedStrings[1236];
        }
        public static string StreamHeaderFormat()
        {
            return CachedStrings[1237];
        }
        public static string Usage()
        {
            return CachedStrings[1238];
        }
        public static string WorkDirPrefix()
        {
            return CachedStrings[1239];
        }
        public static string WorkRoot()
        {
            return CachedStrings[1240];
        }
        public static string WorkerFailed()
        {
            return CachedStrings[1241];
        }
    }
}
