/*
 * Serves a fixed table of 383 strings by decoding slices of one shared UTF-8 byte array on first
 * request and keeping each result for reuse. Every public getter passes its own index plus a
 * hard-coded byte offset and byte length to DecodeString, which decodes that slice, stores the
 * string in CachedStrings at that index and returns it. On later calls the null-coalescing test
 * returns the stored string without touching the bytes again. The slices are packed end to end:
 * each getter's offset equals the previous getter's offset plus its length, running from 0 to 1445
 * bytes in total. Both static arrays must be assigned, with at least 383 slots and at least 1445
 * bytes, before any getter runs.
 */
using System.Runtime.InteropServices;
namespace App.Resources {
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    internal partial class StringDecoder {
        /// <summary>
        /// Holds every string's UTF-8 bytes back to back with no separators, so only the hard-coded
        /// offsets and lengths tell where one string ends and the next begins. The last getter
        /// reads up to byte 1444, so the array needs at least 1445 bytes; a shorter one makes
        /// Encoding.GetString throw ArgumentOutOfRangeException for each getter whose slice runs
        /// past the end. While it is null, any getter whose slot is still empty throws
        /// ArgumentNullException. Replacing the bytes after some strings are cached changes only
        /// the slots still null; cached strings keep their old text.
        /// </summary>
        internal static byte[] EncodedBytes;
        /// <summary>
        /// One slot per getter, indexed 0 to 382, so it needs at least 383 elements; a null slot
        /// means not decoded yet. Every getter reads this array before EncodedBytes, so a null
        /// array throws NullReferenceException and a short one IndexOutOfRangeException, even for
        /// strings that could otherwise come from the cache. Because it is a plain writable array,
        /// setting a slot back to null forces the next call to decode again, and writing a slot
        /// directly changes what that getter returns from then on.
        /// </summary>
        internal static string[] CachedStrings;
        /// <summary>
        /// Decodes count bytes starting at offset and memoizes the result under index. The count is
        /// in bytes, not characters: a slice that holds multi-byte UTF-8 characters gives a shorter
        /// string, for example three bytes forming one character give a string of length 1. Slices
        /// must start and end on character boundaries, because Encoding.UTF8 turns a split or
        /// invalid sequence into U+FFFD replacement characters instead of throwing. A count of 0
        /// decodes to an empty string, which is still non-null and so is cached.
        /// </summary>
        static string DecodeString(int index, int offset, int count) {
            // Each call that reaches this line decodes again; two calls for the same index that
            // both see a null slot, for example from two threads at once, each decode the slice
            // and produce strings with equal content. No lock guards the slot, so the work may be
            // repeated, but the result does not differ.
            string value = System.Text.Encoding.UTF8.GetString(EncodedBytes, offset, count);
            // Storing before returning is what makes later calls skip decoding, since the getter's
            // ?? test then finds a non-null slot. The store is a single reference assignment, so a
            // concurrent reader sees either null or a complete string; when two decodes race, the
            // later store replaces the earlier one.
            CachedStrings[index] = value;
            // Returns the instance just stored, so the first call and later cached calls for an
            // index hand out the same string object unless the slot is overwritten in between.
            return value;
        }
        public static string GetString0() {
            // The table starts at byte 0; this slice covers bytes 0 to 11, and 0 + 12 = 12 is
            // exactly where GetString1 begins.
            return CachedStrings[0] ?? DecodeString(0, 0, 12);
        }
        public static string GetString1() {
            // Bytes 12 to 24; 12 + 13 = 25 is GetString2's offset. The first argument must match
            // the slot tested on the left of ??: if two getters shared an index, whichever ran
            // first would fill the slot and the other would return that string instead of its own.
            return CachedStrings[1] ?? DecodeString(1, 12, 13);
        }
        public static string GetString2() {
            // A one-byte slice at offset 25 decodes to one character when the byte is below 0x80;
            // a higher lone byte is not valid UTF-8 and becomes a replacement character.
            return CachedStrings[2] ?? DecodeString(2, 25, 1);
        }
        public static string GetString3() {
            // Zero-length slice at 26: GetString returns an empty string and reads no bytes,
            // though offset 26 must still be no greater than the array length. The empty string is
            // non-null, so it is cached and the decode runs once. Because 26 + 0 = 26, GetString4
            // starts at the same offset.
            return CachedStrings[3] ?? DecodeString(3, 26, 0);
        }
        public static string GetString4() {
            // Five bytes from 26 to 30, ending where GetString5 begins at 31.
            return CachedStrings[4] ?? DecodeString(4, 26, 5);
        }
        public static string GetString5() {
            return CachedStrings[5] ?? DecodeString(5, 31, 2);
        }
        public static string GetString6() {
            // Bytes 33 to 36; 31 + 2 = 33 from the previous slice, and 33 + 4 = 37 for GetString7.
            return CachedStrings[6] ?? DecodeString(6, 33, 4);
        }
        public static string GetString7() {
            return CachedStrings[7] ?? DecodeString(7, 37, 3);
        }
        public static string GetString8() {
            // First of five one-byte slices at offsets 40, 41, 42, 43 and 44 for indexes 8 to 12,
            // each advancing the offset by exactly one.
            return CachedStrings[8] ?? DecodeString(8, 40, 1);
        }
        public static string GetString9() {
            return CachedStrings[9] ?? DecodeString(9, 41, 1);
        }
        public static string GetString10() {
            return CachedStrings[10] ?? DecodeString(10, 42, 1);
        }
        public static string GetString11() {
            return CachedStrings[11] ?? DecodeString(11, 43, 1);
        }
        public static string GetString12() {
            return CachedStrings[12] ?? DecodeString(12, 44, 1);
        }
        public static string GetString13() {
            // A two-byte slice at 45 breaks the run of single bytes; 45 + 2 = 47, where three more
            // one-byte slices follow at 47, 48 and 49.
            return CachedStrings[13] ?? DecodeString(13, 45, 2);
        }
        public static string GetString14() {
            return CachedStrings[14] ?? DecodeString(14, 47, 1);
        }
        public static string GetString15() {
            return CachedStrings[15] ?? DecodeString(15, 48, 1);
        }
        public static string GetString16() {
            // Last single byte at 49; the next slice starts at 49 + 1 = 50.
            return CachedStrings[16] ?? DecodeString(16, 49, 1);
        }
        public static string GetString17() {
            // 28 bytes from 50 to 77; this getter and the next have the longest slices among the
            // first twenty.
            return CachedStrings[17] ?? DecodeString(17, 50, 28);
        }
        public static string GetString18() {
            // Another 28 bytes, so 78 + 28 = 106 for GetString19.
            return CachedStrings[18] ?? DecodeString(18, 78, 28);
        }
        public static string GetString19() {
            // 106 + 12 = 118, the offset of the first of four four-byte slices at 118, 122, 126
            // and 130.
            return CachedStrings[19] ?? DecodeString(19, 106, 12);
        }
        public static string GetString20() {
            return CachedStrings[20] ?? DecodeString(20, 118, 4);
        }
        public static string GetString21() {
            return CachedStrings[21] ?? DecodeString(21, 122, 4);
        }
        public static string GetString22() {
            return CachedStrings[22] ?? DecodeString(22, 126, 4);
        }
        public static string GetString23() {
            return CachedStrings[23] ?? DecodeString(23, 130, 4);
        }
        public static string GetString24() {
            // The four-byte run ends at 130 + 4 = 134, where this three-byte slice covers bytes
            // 134 to 136.
            return CachedStrings[24] ?? DecodeString(24, 134, 3);
        }
        public static string GetString25() {
            return CachedStrings[25] ?? DecodeString(25, 137, 2);
        }
        public static string GetString26() {
            return CachedStrings[26] ?? DecodeString(26, 139, 2);
        }
        public static string GetString27() {
            // Six bytes from 141 to 146; the two-byte slices before it at 137 and 139 lead here,
            // since 139 + 2 = 141.
            return CachedStrings[27] ?? DecodeString(27, 141, 6);
        }
        public static string GetString28() {
            return CachedStrings[28] ?? DecodeString(28, 147, 4);
        }
        public static string GetString29() {
            return CachedStrings[29] ?? DecodeString(29, 151, 3);
        }
        public static string GetString30() {
            return CachedStrings[30] ?? DecodeString(30, 154, 3);
        }
        public static string GetString31() {
            return CachedStrings[31] ?? DecodeString(31, 157, 3);
        }
        public static string GetString32() {
            // Part of five three-byte slices at 151, 154, 157, 160 and 163; each offset is the
            // previous plus 3, reaching 166.
            return CachedStrings[32] ?? DecodeString(32, 160, 3);
        }
        public static string GetString33() {
            return CachedStrings[33] ?? DecodeString(33, 163, 3);
        }
        public static string GetString34() {
            return CachedStrings[34] ?? DecodeString(34, 166, 4);
        }
        public static string GetString35() {
            return CachedStrings[35] ?? DecodeString(35, 170, 5);
        }
        public static string GetString36() {
            return CachedStrings[36] ?? DecodeString(36, 175, 5);
        }
        public static string GetString37() {
            return CachedStrings[37] ?? DecodeString(37, 180, 6);
        }
        public static string GetString38() {
            return CachedStrings[38] ?? DecodeString(38, 186, 5);
        }
        public static string GetString39() {
            return CachedStrings[39] ?? DecodeString(39, 191, 6);
        }
        public static string GetString40() {
            // Seven bytes from 197 to 203, so 197 + 7 = 204 for GetString41.
            return CachedStrings[40] ?? DecodeString(40, 197, 7);
        }
        public static string GetString41() {
            return CachedStrings[41] ?? DecodeString(41, 204, 4);
        }
        public static string GetString42() {
            return CachedStrings[42] ?? DecodeString(42, 208, 6);
        }
        public static string GetString43() {
            return CachedStrings[43] ?? DecodeString(43, 214, 4);
        }
        public static string GetString44() {
            return CachedStrings[44] ?? DecodeString(44, 218, 3);
        }
        public static string GetString45() {
            return CachedStrings[45] ?? DecodeString(45, 221, 4);
        }
        public static string GetString46() {
            return CachedStrings[46] ?? DecodeString(46, 225, 6);
        }
        public static string GetString47() {
            return CachedStrings[47] ?? DecodeString(47, 231, 6);
        }
        public static string GetString48() {
            return CachedStrings[48] ?? DecodeString(48, 237, 7);
        }
        public static string GetString49() {
            return CachedStrings[49] ?? DecodeString(49, 244, 4);
        }
        public static string GetString50() {
            // Nine bytes from 248 to 256; 248 + 9 = 257 is GetString51's offset.
            return CachedStrings[50] ?? DecodeString(50, 248, 9);
        }
        public static string GetString51() {
            return CachedStrings[51] ?? DecodeString(51, 257, 7);
        }
        public static string GetString52() {
            return CachedStrings[52] ?? DecodeString(52, 264, 7);
        }
        public static string GetString53() {
            return CachedStrings[53] ?? DecodeString(53, 271, 4);
        }
        public static string GetString54() {
            return CachedStrings[54] ?? DecodeString(54, 275, 3);
        }
        public static string GetString55() {
            return CachedStrings[55] ?? DecodeString(55, 278, 3);
        }
        public static string GetString56() {
            return CachedStrings[56] ?? DecodeString(56, 281, 5);
        }
        public static string GetString57() {
            return CachedStrings[57] ?? DecodeString(57, 286, 5);
        }
        public static string GetString58() {
            return CachedStrings[58] ?? DecodeString(58, 291, 4);
        }
        public static string GetString59() {
            return CachedStrings[59] ?? DecodeString(59, 295, 5);
        }
        public static string GetString60() {
            return CachedStrings[60] ?? DecodeString(60, 300, 2);
        }
        public static string GetString61() {
            // Eleven bytes from 302 to 312; 302 + 11 = 313.
            return CachedStrings[61] ?? DecodeString(61, 302, 11);
        }
        public static string GetString62() {
            // Twelve bytes from 313 to 324, so GetString63 starts at 325.
            return CachedStrings[62] ?? DecodeString(62, 313, 12);
        }
        public static string GetString63() {
            return CachedStrings[63] ?? DecodeString(63, 325, 3);
        }
        public static string GetString64() {
            // Eleven bytes at 328, after the three-byte slice at 325; 328 + 11 = 339.
            return CachedStrings[64] ?? DecodeString(64, 328, 11);
        }
        public static string GetString65() {
            return CachedStrings[65] ?? DecodeString(65, 339, 3);
        }
        public static string GetString66() {
            return CachedStrings[66] ?? DecodeString(66, 342, 3);
        }
        public static string GetString67() {
            return CachedStrings[67] ?? DecodeString(67, 345, 3);
        }
        public static string GetString68() {
            // One of three four-byte slices at 348, 352 and 356 that end at 360.
            return CachedStrings[68] ?? DecodeString(68, 348, 4);
        }
        public static string GetString69() {
            return CachedStrings[69] ?? DecodeString(69, 352, 4);
        }
        public static string GetString70() {
            return CachedStrings[70] ?? DecodeString(70, 356, 4);
        }
        public static string GetString71() {
            // Bytes 360 to 362; 360 + 3 = 363 begins the run of one-byte slices.
            return CachedStrings[71] ?? DecodeString(71, 360, 3);
        }
        public static string GetString72() {
            // First of ten one-byte slices, indexes 72 to 81 at offsets 363 to 372, so here offset
            // = 363 + (index − 72); index 72 gives 363.
            return CachedStrings[72] ?? DecodeString(72, 363, 1);
        }
        public static string GetString73() {
            return CachedStrings[73] ?? DecodeString(73, 364, 1);
        }
        public static string GetString74() {
            return CachedStrings[74] ?? DecodeString(74, 365, 1);
        }
        public static string GetString75() {
            return CachedStrings[75] ?? DecodeString(75, 366, 1);
        }
        public static string GetString76() {
            return CachedStrings[76] ?? DecodeString(76, 367, 1);
        }
        public static string GetString77() {
            return CachedStrings[77] ?? DecodeString(77, 368, 1);
        }
        public static string GetString78() {
            return CachedStrings[78] ?? DecodeString(78, 369, 1);
        }
        public static string GetString79() {
            return CachedStrings[79] ?? DecodeString(79, 370, 1);
        }
        public static string GetString80() {
            return CachedStrings[80] ?? DecodeString(80, 371, 1);
        }
        public static string GetString81() {
            // Last single byte at 372, since 363 + (81 − 72) = 372; the next offset is 373.
            return CachedStrings[81] ?? DecodeString(81, 372, 1);
        }
        public static string GetString82() {
            // First of 90 two-byte slices, indexes 82 to 171, with offset = 373 + 2 × (index −
            // 82). Each may hold two ASCII characters or one two-byte UTF-8 character.
            return CachedStrings[82] ?? DecodeString(82, 373, 2);
        }
        public static string GetString83() {
            return CachedStrings[83] ?? DecodeString(83, 375, 2);
        }
        public static string GetString84() {
            return CachedStrings[84] ?? DecodeString(84, 377, 2);
        }
        public static string GetString85() {
            return CachedStrings[85] ?? DecodeString(85, 379, 2);
        }
        public static string GetString86() {
            return CachedStrings[86] ?? DecodeString(86, 381, 2);
        }
        public static string GetString87() {
            return CachedStrings[87] ?? DecodeString(87, 383, 2);
        }
        public static string GetString88() {
            return CachedStrings[88] ?? DecodeString(88, 385, 2);
        }
        public static string GetString89() {
            return CachedStrings[89] ?? DecodeString(89, 387, 2);
        }
        public static string GetString90() {
            return CachedStrings[90] ?? DecodeString(90, 389, 2);
        }
        public static string GetString91() {
            return CachedStrings[91] ?? DecodeString(91, 391, 2);
        }
        public static string GetString92() {
            return CachedStrings[92] ?? DecodeString(92, 393, 2);
        }
        public static string GetString93() {
            return CachedStrings[93] ?? DecodeString(93, 395, 2);
        }
        public static string GetString94() {
            return CachedStrings[94] ?? DecodeString(94, 397, 2);
        }
        public static string GetString95() {
            return CachedStrings[95] ?? DecodeString(95, 399, 2);
        }
        public static string GetString96() {
            return CachedStrings[96] ?? DecodeString(96, 401, 2);
        }
        public static string GetString97() {
            return CachedStrings[97] ?? DecodeString(97, 403, 2);
        }
        public static string GetString98() {
            return CachedStrings[98] ?? DecodeString(98, 405, 2);
        }
        public static string GetString99() {
            return CachedStrings[99] ?? DecodeString(99, 407, 2);
        }
        public static string GetString100() {
            // Worked check of the formula: 373 + 2 × (100 − 82) = 373 + 36 = 409, the offset
            // passed here.
            return CachedStrings[100] ?? DecodeString(100, 409, 2);
        }
        public static string GetString101() {
            return CachedStrings[101] ?? DecodeString(101, 411, 2);
        }
        public static string GetString102() {
            return CachedStrings[102] ?? DecodeString(102, 413, 2);
        }
        public static string GetString103() {
            return CachedStrings[103] ?? DecodeString(103, 415, 2);
        }
        public static string GetString104() {
            return CachedStrings[104] ?? DecodeString(104, 417, 2);
        }
        public static string GetString105() {
            return CachedStrings[105] ?? DecodeString(105, 419, 2);
        }
        public static string GetString106() {
            return CachedStrings[106] ?? DecodeString(106, 421, 2);
        }
        public static string GetString107() {
            return CachedStrings[107] ?? DecodeString(107, 423, 2);
        }
        public static string GetString108() {
            return CachedStrings[108] ?? DecodeString(108, 425, 2);
        }
        public static string GetString109() {
            return CachedStrings[109] ?? DecodeString(109, 427, 2);
        }
        public static string GetString110() {
            return CachedStrings[110] ?? DecodeString(110, 429, 2);
        }
        public static string GetString111() {
            return CachedStrings[111] ?? DecodeString(111, 431, 2);
        }
        public static string GetString112() {
            return CachedStrings[112] ?? DecodeString(112, 433, 2);
        }
        public static string GetString113() {
            return CachedStrings[113] ?? DecodeString(113, 435, 2);
        }
        public static string GetString114() {
            return CachedStrings[114] ?? DecodeString(114, 437, 2);
        }
        public static string GetString115() {
            return CachedStrings[115] ?? DecodeString(115, 439, 2);
        }
        public static string GetString116() {
            return CachedStrings[116] ?? DecodeString(116, 441, 2);
        }
        public static string GetString117() {
            // Index 117: 373 + 2 × 35 = 443, matching this call.
            return CachedStrings[117] ?? DecodeString(117, 443, 2);
        }
        public static string GetString118() {
            return CachedStrings[118] ?? DecodeString(118, 445, 2);
        }
        public static string GetString119() {
            return CachedStrings[119] ?? DecodeString(119, 447, 2);
        }
        public static string GetString120() {
            return CachedStrings[120] ?? DecodeString(120, 449, 2);
        }
        public static string GetString121() {
            return CachedStrings[121] ?? DecodeString(121, 451, 2);
        }
        public static string GetString122() {
            return CachedStrings[122] ?? DecodeString(122, 453, 2);
        }
        public static string GetString123() {
            return CachedStrings[123] ?? DecodeString(123, 455, 2);
        }
        public static string GetString124() {
            return CachedStrings[124] ?? DecodeString(124, 457, 2);
        }
        public static string GetString125() {
            return CachedStrings[125] ?? DecodeString(125, 459, 2);
        }
        public static string GetString126() {
            return CachedStrings[126] ?? DecodeString(126, 461, 2);
        }
        public static string GetString127() {
            return CachedStrings[127] ?? DecodeString(127, 463, 2);
        }
        public static string GetString128() {
            return CachedStrings[128] ?? DecodeString(128, 465, 2);
        }
        public static string GetString129() {
            return CachedStrings[129] ?? DecodeString(129, 467, 2);
        }
        public static string GetString130() {
            return CachedStrings[130] ?? DecodeString(130, 469, 2);
        }
        public static string GetString131() {
            return CachedStrings[131] ?? DecodeString(131, 471, 2);
        }
        public static string GetString132() {
            return CachedStrings[132] ?? DecodeString(132, 473, 2);
        }
        public static string GetString133() {
            return CachedStrings[133] ?? DecodeString(133, 475, 2);
        }
        public static string GetString134() {
            return CachedStrings[134] ?? DecodeString(134, 477, 2);
        }
        public static string GetString135() {
            return CachedStrings[135] ?? DecodeString(135, 479, 2);
        }
        public static string GetString136() {
            return CachedStrings[136] ?? DecodeString(136, 481, 2);
        }
        public static string GetString137() {
            return CachedStrings[137] ?? DecodeString(137, 483, 2);
        }
        public static string GetString138() {
            return CachedStrings[138] ?? DecodeString(138, 485, 2);
        }
        public static string GetString139() {
            return CachedStrings[139] ?? DecodeString(139, 487, 2);
        }
        public static string GetString140() {
            return CachedStrings[140] ?? DecodeString(140, 489, 2);
        }
        public static string GetString141() {
            return CachedStrings[141] ?? DecodeString(141, 491, 2);
        }
        public static string GetString142() {
            return CachedStrings[142] ?? DecodeString(142, 493, 2);
        }
        public static string GetString143() {
            return CachedStrings[143] ?? DecodeString(143, 495, 2);
        }
        public static string GetString144() {
            return CachedStrings[144] ?? DecodeString(144, 497, 2);
        }
        public static string GetString145() {
            return CachedStrings[145] ?? DecodeString(145, 499, 2);
        }
        public static string GetString146() {
            return CachedStrings[146] ?? DecodeString(146, 501, 2);
        }
        public static string GetString147() {
            return CachedStrings[147] ?? DecodeString(147, 503, 2);
        }
        public static string GetString148() {
            return CachedStrings[148] ?? DecodeString(148, 505, 2);
        }
        public static string GetString149() {
            return CachedStrings[149] ?? DecodeString(149, 507, 2);
        }
        public static string GetString150() {
            return CachedStrings[150] ?? DecodeString(150, 509, 2);
        }
        public static string GetString151() {
            // Index 151: 373 + 2 × 69 = 511, matching this call.
            return CachedStrings[151] ?? DecodeString(151, 511, 2);
        }
        public static string GetString152() {
            return CachedStrings[152] ?? DecodeString(152, 513, 2);
        }
        public static string GetString153() {
            return CachedStrings[153] ?? DecodeString(153, 515, 2);
        }
        public static string GetString154() {
            return CachedStrings[154] ?? DecodeString(154, 517, 2);
        }
        public static string GetString155() {
            return CachedStrings[155] ?? DecodeString(155, 519, 2);
        }
        public static string GetString156() {
            return CachedStrings[156] ?? DecodeString(156, 521, 2);
        }
        public static string GetString157() {
            return CachedStrings[157] ?? DecodeString(157, 523, 2);
        }
        public static string GetString158() {
            return CachedStrings[158] ?? DecodeString(158, 525, 2);
        }
        public static string GetString159() {
            return CachedStrings[159] ?? DecodeString(159, 527, 2);
        }
        public static string GetString160() {
            return CachedStrings[160] ?? DecodeString(160, 529, 2);
        }
        public static string GetString161() {
            return CachedStrings[161] ?? DecodeString(161, 531, 2);
        }
        public static string GetString162() {
            return CachedStrings[162] ?? DecodeString(162, 533, 2);
        }
        public static string GetString163() {
            return CachedStrings[163] ?? DecodeString(163, 535, 2);
        }
        public static string GetString164() {
            return CachedStrings[164] ?? DecodeString(164, 537, 2);
        }
        public static string GetString165() {
            return CachedStrings[165] ?? DecodeString(165, 539, 2);
        }
        public static string GetString166() {
            return CachedStrings[166] ?? DecodeString(166, 541, 2);
        }
        public static string GetString167() {
            return CachedStrings[167] ?? DecodeString(167, 543, 2);
        }
        public static string GetString168() {
            return CachedStrings[168] ?? DecodeString(168, 545, 2);
        }
        public static string GetString169() {
            return CachedStrings[169] ?? DecodeString(169, 547, 2);
        }
        public static string GetString170() {
            return CachedStrings[170] ?? DecodeString(170, 549, 2);
        }
        public static string GetString171() {
            // Last two-byte slice, bytes 551 and 552, since 373 + 2 × 89 = 551; the next offset is
            // 553.
            return CachedStrings[171] ?? DecodeString(171, 551, 2);
        }
        public static string GetString172() {
            // First of 156 three-byte slices, indexes 172 to 327, with offset = 553 + 3 × (index −
            // 172). Three bytes may be up to three ASCII characters or one three-byte UTF-8
            // character.
            return CachedStrings[172] ?? DecodeString(172, 553, 3);
        }
        public static string GetString173() {
            return CachedStrings[173] ?? DecodeString(173, 556, 3);
        }
        public static string GetString174() {
            return CachedStrings[174] ?? DecodeString(174, 559, 3);
        }
        public static string GetString175() {
            return CachedStrings[175] ?? DecodeString(175, 562, 3);
        }
        public static string GetString176() {
            return CachedStrings[176] ?? DecodeString(176, 565, 3);
        }
        public static string GetString177() {
            return CachedStrings[177] ?? DecodeString(177, 568, 3);
        }
        public static string GetString178() {
            return CachedStrings[178] ?? DecodeString(178, 571, 3);
        }
        public static string GetString179() {
            return CachedStrings[179] ?? DecodeString(179, 574, 3);
        }
        public static string GetString180() {
            return CachedStrings[180] ?? DecodeString(180, 577, 3);
        }
        public static string GetString181() {
            return CachedStrings[181] ?? DecodeString(181, 580, 3);
        }
        public static string GetString182() {
            return CachedStrings[182] ?? DecodeString(182, 583, 3);
        }
        public static string GetString183() {
            return CachedStrings[183] ?? DecodeString(183, 586, 3);
        }
        public static string GetString184() {
            return CachedStrings[184] ?? DecodeString(184, 589, 3);
        }
        public static string GetString185() {
            return CachedStrings[185] ?? DecodeString(185, 592, 3);
        }
        public static string GetString186() {
            return CachedStrings[186] ?? DecodeString(186, 595, 3);
        }
        public static string GetString187() {
            return CachedStrings[187] ?? DecodeString(187, 598, 3);
        }
        public static string GetString188() {
            return CachedStrings[188] ?? DecodeString(188, 601, 3);
        }
        public static string GetString189() {
            return CachedStrings[189] ?? DecodeString(189, 604, 3);
        }
        public static string GetString190() {
            return CachedStrings[190] ?? DecodeString(190, 607, 3);
        }
        public static string GetString191() {
            return CachedStrings[191] ?? DecodeString(191, 610, 3);
        }
        public static string GetString192() {
            return CachedStrings[192] ?? DecodeString(192, 613, 3);
        }
        public static string GetString193() {
            return CachedStrings[193] ?? DecodeString(193, 616, 3);
        }
        public static string GetString194() {
            return CachedStrings[194] ?? DecodeString(194, 619, 3);
        }
        public static string GetString195() {
            return CachedStrings[195] ?? DecodeString(195, 622, 3);
        }
        public static string GetString196() {
            return CachedStrings[196] ?? DecodeString(196, 625, 3);
        }
        public static string GetString197() {
            return CachedStrings[197] ?? DecodeString(197, 628, 3);
        }
        public static string GetString198() {
            return CachedStrings[198] ?? DecodeString(198, 631, 3);
        }
        public static string GetString199() {
            return CachedStrings[199] ?? DecodeString(199, 634, 3);
        }
        public static string GetString200() {
            return CachedStrings[200] ?? DecodeString(200, 637, 3);
        }
        public static string GetString201() {
            return CachedStrings[201] ?? DecodeString(201, 640, 3);
        }
        public static string GetString202() {
            return CachedStrings[202] ?? DecodeString(202, 643, 3);
        }
        public static string GetString203() {
            return CachedStrings[203] ?? DecodeString(203, 646, 3);
        }
        public static string GetString204() {
            return CachedStrings[204] ?? DecodeString(204, 649, 3);
        }
        public static string GetString205() {
            return CachedStrings[205] ?? DecodeString(205, 652, 3);
        }
        public static string GetString206() {
            return CachedStrings[206] ?? DecodeString(206, 655, 3);
        }
        public static string GetString207() {
            return CachedStrings[207] ?? DecodeString(207, 658, 3);
        }
        public static string GetString208() {
            // Index 208: 553 + 3 × 36 = 553 + 108 = 661, matching this call.
            return CachedStrings[208] ?? DecodeString(208, 661, 3);
        }
        public static string GetString209() {
            return CachedStrings[209] ?? DecodeString(209, 664, 3);
        }
        public static string GetString210() {
            return CachedStrings[210] ?? DecodeString(210, 667, 3);
        }
        public static string GetString211() {
            return CachedStrings[211] ?? DecodeString(211, 670, 3);
        }
        public static string GetString212() {
            return CachedStrings[212] ?? DecodeString(212, 673, 3);
        }
        public static string GetString213() {
            return CachedStrings[213] ?? DecodeString(213, 676, 3);
        }
        public static string GetString214() {
            return CachedStrings[214] ?? DecodeString(214, 679, 3);
        }
        public static string GetString215() {
            return CachedStrings[215] ?? DecodeString(215, 682, 3);
        }
        public static string GetString216() {
            return CachedStrings[216] ?? DecodeString(216, 685, 3);
        }
        public static string GetString217() {
            return CachedStrings[217] ?? DecodeString(217, 688, 3);
        }
        public static string GetString218() {
            return CachedStrings[218] ?? DecodeString(218, 691, 3);
        }
        public static string GetString219() {
            return CachedStrings[219] ?? DecodeString(219, 694, 3);
        }
        public static string GetString220() {
            return CachedStrings[220] ?? DecodeString(220, 697, 3);
        }
        public static string GetString221() {
            return CachedStrings[221] ?? DecodeString(221, 700, 3);
        }
        public static string GetString222() {
            return CachedStrings[222] ?? DecodeString(222, 703, 3);
        }
        public static string GetString223() {
            return CachedStrings[223] ?? DecodeString(223, 706, 3);
        }
        public static string GetString224() {
            return CachedStrings[224] ?? DecodeString(224, 709, 3);
        }
        public static string GetString225() {
            return CachedStrings[225] ?? DecodeString(225, 712, 3);
        }
        public static string GetString226() {
            return CachedStrings[226] ?? DecodeString(226, 715, 3);
        }
        public static string GetString227() {
            return CachedStrings[227] ?? DecodeString(227, 718, 3);
        }
        public static string GetString228() {
            return CachedStrings[228] ?? DecodeString(228, 721, 3);
        }
        public static string GetString229() {
            return CachedStrings[229] ?? DecodeString(229, 724, 3);
        }
        public static string GetString230() {
            return CachedStrings[230] ?? DecodeString(230, 727, 3);
        }
        public static string GetString231() {
            return CachedStrings[231] ?? DecodeString(231, 730, 3);
        }
        public static string GetString232() {
            return CachedStrings[232] ?? DecodeString(232, 733, 3);
        }
        public static string GetString233() {
            return CachedStrings[233] ?? DecodeString(233, 736, 3);
        }
        public static string GetString234() {
            return CachedStrings[234] ?? DecodeString(234, 739, 3);
        }
        public static string GetString235() {
            return CachedStrings[235] ?? DecodeString(235, 742, 3);
        }
        public static string GetString236() {
            return CachedStrings[236] ?? DecodeString(236, 745, 3);
        }
        public static string GetString237() {
            return CachedStrings[237] ?? DecodeString(237, 748, 3);
        }
        public static string GetString238() {
            return CachedStrings[238] ?? DecodeString(238, 751, 3);
        }
        public static string GetString239() {
            return CachedStrings[239] ?? DecodeString(239, 754, 3);
        }
        public static string GetString240() {
            return CachedStrings[240] ?? DecodeString(240, 757, 3);
        }
        public static string GetString241() {
            return CachedStrings[241] ?? DecodeString(241, 760, 3);
        }
        public static string GetString242() {
            return CachedStrings[242] ?? DecodeString(242, 763, 3);
        }
        public static string GetString243() {
            return CachedStrings[243] ?? DecodeString(243, 766, 3);
        }
        public static string GetString244() {
            return CachedStrings[244] ?? DecodeString(244, 769, 3);
        }
        public static string GetString245() {
            return CachedStrings[245] ?? DecodeString(245, 772, 3);
        }
        public static string GetString246() {
            return CachedStrings[246] ?? DecodeString(246, 775, 3);
        }
        public static string GetString247() {
            return CachedStrings[247] ?? DecodeString(247, 778, 3);
        }
        public static string GetString248() {
            return CachedStrings[248] ?? DecodeString(248, 781, 3);
        }
        public static string GetString249() {
            return CachedStrings[249] ?? DecodeString(249, 784, 3);
        }
        public static string GetString250() {
            // Index 250: 553 + 3 × 78 = 553 + 234 = 787, matching this call.
            return CachedStrings[250] ?? DecodeString(250, 787, 3);
        }
        public static string GetString251() {
            return CachedStrings[251] ?? DecodeString(251, 790, 3);
        }
        public static string GetString252() {
            return CachedStrings[252] ?? DecodeString(252, 793, 3);
        }
        public static string GetString253() {
            return CachedStrings[253] ?? DecodeString(253, 796, 3);
        }
        public static string GetString254() {
            return CachedStrings[254] ?? DecodeString(254, 799, 3);
        }
        public static string GetString255() {
            return CachedStrings[255] ?? DecodeString(255, 802, 3);
        }
        public static string GetString256() {
            return CachedStrings[256] ?? DecodeString(256, 805, 3);
        }
        public static string GetString257() {
            return CachedStrings[257] ?? DecodeString(257, 808, 3);
        }
        public static string GetString258() {
            return CachedStrings[258] ?? DecodeString(258, 811, 3);
        }
        public static string GetString259() {
            return CachedStrings[259] ?? DecodeString(259, 814, 3);
        }
        public static string GetString260() {
            return CachedStrings[260] ?? DecodeString(260, 817, 3);
        }
        public static string GetString261() {
            return CachedStrings[261] ?? DecodeString(261, 820, 3);
        }
        public static string GetString262() {
            return CachedStrings[262] ?? DecodeString(262, 823, 3);
        }
        public static string GetString263() {
            return CachedStrings[263] ?? DecodeString(263, 826, 3);
        }
        public static string GetString264() {
            return CachedStrings[264] ?? DecodeString(264, 829, 3);
        }
        public static string GetString265() {
            return CachedStrings[265] ?? DecodeString(265, 832, 3);
        }
        public static string GetString266() {
            return CachedStrings[266] ?? DecodeString(266, 835, 3);
        }
        public static string GetString267() {
            return CachedStrings[267] ?? DecodeString(267, 838, 3);
        }
        public static string GetString268() {
            return CachedStrings[268] ?? DecodeString(268, 841, 3);
        }
        public static string GetString269() {
            return CachedStrings[269] ?? DecodeString(269, 844, 3);
        }
        public static string GetString270() {
            return CachedStrings[270] ?? DecodeString(270, 847, 3);
        }
        public static string GetString271() {
            return CachedStrings[271] ?? DecodeString(271, 850, 3);
        }
        public static string GetString272() {
            return CachedStrings[272] ?? DecodeString(272, 853, 3);
        }
        public static string GetString273() {
            return CachedStrings[273] ?? DecodeString(273, 856, 3);
        }
        public static string GetString274() {
            return CachedStrings[274] ?? DecodeString(274, 859, 3);
        }
        public static string GetString275() {
            return CachedStrings[275] ?? DecodeString(275, 862, 3);
        }
        public static string GetString276() {
            return CachedStrings[276] ?? DecodeString(276, 865, 3);
        }
        public static string GetString277() {
            return CachedStrings[277] ?? DecodeString(277, 868, 3);
        }
        public static string GetString278() {
            return CachedStrings[278] ?? DecodeString(278, 871, 3);
        }
        public static string GetString279() {
            return CachedStrings[279] ?? DecodeString(279, 874, 3);
        }
        public static string GetString280() {
            return CachedStrings[280] ?? DecodeString(280, 877, 3);
        }
        public static string GetString281() {
            return CachedStrings[281] ?? DecodeString(281, 880, 3);
        }
        public static string GetString282() {
            return CachedStrings[282] ?? DecodeString(282, 883, 3);
        }
        public static string GetString283() {
            return CachedStrings[283] ?? DecodeString(283, 886, 3);
        }
        public static string GetString284() {
            return CachedStrings[284] ?? DecodeString(284, 889, 3);
        }
        public static string GetString285() {
            return CachedStrings[285] ?? DecodeString(285, 892, 3);
        }
        public static string GetString286() {
            return CachedStrings[286] ?? DecodeString(286, 895, 3);
        }
        public static string GetString287() {
            return CachedStrings[287] ?? DecodeString(287, 898, 3);
        }
        public static string GetString288() {
            // Index 288: 553 + 3 × 116 = 553 + 348 = 901, matching this call.
            return CachedStrings[288] ?? DecodeString(288, 901, 3);
        }
        public static string GetString289() {
            return CachedStrings[289] ?? DecodeString(289, 904, 3);
        }
        public static string GetString290() {
            return CachedStrings[290] ?? DecodeString(290, 907, 3);
        }
        public static string GetString291() {
            return CachedStrings[291] ?? DecodeString(291, 910, 3);
        }
        public static string GetString292() {
            return CachedStrings[292] ?? DecodeString(292, 913, 3);
        }
        public static string GetString293() {
            return CachedStrings[293] ?? DecodeString(293, 916, 3);
        }
        public static string GetString294() {
            return CachedStrings[294] ?? DecodeString(294, 919, 3);
        }
        public static string GetString295() {
            return CachedStrings[295] ?? DecodeString(295, 922, 3);
        }
        public static string GetString296() {
            return CachedStrings[296] ?? DecodeString(296, 925, 3);
        }
        public static string GetString297() {
            return CachedStrings[297] ?? DecodeString(297, 928, 3);
        }
        public static string GetString298() {
            return CachedStrings[298] ?? DecodeString(298, 931, 3);
        }
        public static string GetString299() {
            return CachedStrings[299] ?? DecodeString(299, 934, 3);
        }
        public static string GetString300() {
            return CachedStrings[300] ?? DecodeString(300, 937, 3);
        }
        public static string GetString301() {
            return CachedStrings[301] ?? DecodeString(301, 940, 3);
        }
        public static string GetString302() {
            return CachedStrings[302] ?? DecodeString(302, 943, 3);
        }
        public static string GetString303() {
            return CachedStrings[303] ?? DecodeString(303, 946, 3);
        }
        public static string GetString304() {
            return CachedStrings[304] ?? DecodeString(304, 949, 3);
        }
        public static string GetString305() {
            return CachedStrings[305] ?? DecodeString(305, 952, 3);
        }
        public static string GetString306() {
            return CachedStrings[306] ?? DecodeString(306, 955, 3);
        }
        public static string GetString307() {
            return CachedStrings[307] ?? DecodeString(307, 958, 3);
        }
        public static string GetString308() {
            return CachedStrings[308] ?? DecodeString(308, 961, 3);
        }
        public static string GetString309() {
            return CachedStrings[309] ?? DecodeString(309, 964, 3);
        }
        public static string GetString310() {
            return CachedStrings[310] ?? DecodeString(310, 967, 3);
        }
        public static string GetString311() {
            return CachedStrings[311] ?? DecodeString(311, 970, 3);
        }
        public static string GetString312() {
            return CachedStrings[312] ?? DecodeString(312, 973, 3);
        }
        public static string GetString313() {
            return CachedStrings[313] ?? DecodeString(313, 976, 3);
        }
        public static string GetString314() {
            return CachedStrings[314] ?? DecodeString(314, 979, 3);
        }
        public static string GetString315() {
            return CachedStrings[315] ?? DecodeString(315, 982, 3);
        }
        public static string GetString316() {
            return CachedStrings[316] ?? DecodeString(316, 985, 3);
        }
        public static string GetString317() {
            return CachedStrings[317] ?? DecodeString(317, 988, 3);
        }
        public static string GetString318() {
            return CachedStrings[318] ?? DecodeString(318, 991, 3);
        }
        public static string GetString319() {
            return CachedStrings[319] ?? DecodeString(319, 994, 3);
        }
        public static string GetString320() {
            return CachedStrings[320] ?? DecodeString(320, 997, 3);
        }
        public static string GetString321() {
            return CachedStrings[321] ?? DecodeString(321, 1000, 3);
        }
        public static string GetString322() {
            return CachedStrings[322] ?? DecodeString(322, 1003, 3);
        }
        public static string GetString323() {
            return CachedStrings[323] ?? DecodeString(323, 1006, 3);
        }
        public static string GetString324() {
            return CachedStrings[324] ?? DecodeString(324, 1009, 3);
        }
        public static string GetString325() {
            return CachedStrings[325] ?? DecodeString(325, 1012, 3);
        }
        public static string GetString326() {
            return CachedStrings[326] ?? DecodeString(326, 1015, 3);
        }
        public static string GetString327() {
            // Last three-byte slice: 553 + 3 × 155 = 1018, covering bytes 1018 to 1020, so the run
            // ends at 1021.
            return CachedStrings[327] ?? DecodeString(327, 1018, 3);
        }
        public static string GetString328() {
            // Four bytes at 1021, the first of the irregular lengths that fill the rest of the
            // table; inserting or resizing any slice means shifting every later offset by the same
            // amount.
            return CachedStrings[328] ?? DecodeString(328, 1021, 4);
        }
        public static string GetString329() {
            return CachedStrings[329] ?? DecodeString(329, 1025, 5);
        }
        public static string GetString330() {
            // Nine bytes at 1030; the next getter also takes nine, so 1039 + 9 = 1048.
            return CachedStrings[330] ?? DecodeString(330, 1030, 9);
        }
        public static string GetString331() {
            return CachedStrings[331] ?? DecodeString(331, 1039, 9);
        }
        public static string GetString332() {
            return CachedStrings[332] ?? DecodeString(332, 1048, 4);
        }
        public static string GetString333() {
            return CachedStrings[333] ?? DecodeString(333, 1052, 7);
        }
        public static string GetString334() {
            // Twelve bytes from 1059 to 1070, then fourteen from 1071, reaching 1085.
            return CachedStrings[334] ?? DecodeString(334, 1059, 12);
        }
        public static string GetString335() {
            return CachedStrings[335] ?? DecodeString(335, 1071, 14);
        }
        public static string GetString336() {
            return CachedStrings[336] ?? DecodeString(336, 1085, 6);
        }
        public static string GetString337() {
            return CachedStrings[337] ?? DecodeString(337, 1091, 7);
        }
        public static string GetString338() {
            return CachedStrings[338] ?? DecodeString(338, 1098, 6);
        }
        public static string GetString339() {
            return CachedStrings[339] ?? DecodeString(339, 1104, 2);
        }
        public static string GetString340() {
            // Twenty-three bytes from 1106 to 1128, the longest slice after the 28-byte pair near
            // the start.
            return CachedStrings[340] ?? DecodeString(340, 1106, 23);
        }
        public static string GetString341() {
            return CachedStrings[341] ?? DecodeString(341, 1129, 9);
        }
        public static string GetString342() {
            return CachedStrings[342] ?? DecodeString(342, 1138, 4);
        }
        public static string GetString343() {
            return CachedStrings[343] ?? DecodeString(343, 1142, 12);
        }
        public static string GetString344() {
            return CachedStrings[344] ?? DecodeString(344, 1154, 10);
        }
        public static string GetString345() {
            return CachedStrings[345] ?? DecodeString(345, 1164, 2);
        }
        public static string GetString346() {
            // Fifteen bytes at 1166; 1166 + 15 = 1181, which is a one-byte slice before another
            // fifteen-byte one.
            return CachedStrings[346] ?? DecodeString(346, 1166, 15);
        }
        public static string GetString347() {
            return CachedStrings[347] ?? DecodeString(347, 1181, 1);
        }
        public static string GetString348() {
            // 1182 + 15 = 1197, where single bytes at 1197 and 1198 follow.
            return CachedStrings[348] ?? DecodeString(348, 1182, 15);
        }
        public static string GetString349() {
            return CachedStrings[349] ?? DecodeString(349, 1197, 1);
        }
        public static string GetString350() {
            return CachedStrings[350] ?? DecodeString(350, 1198, 1);
        }
        public static string GetString351() {
            return CachedStrings[351] ?? DecodeString(351, 1199, 2);
        }
        public static string GetString352() {
            return CachedStrings[352] ?? DecodeString(352, 1201, 1);
        }
        public static string GetString353() {
            return CachedStrings[353] ?? DecodeString(353, 1202, 9);
        }
        public static string GetString354() {
            return CachedStrings[354] ?? DecodeString(354, 1211, 2);
        }
        public static string GetString355() {
            // Thirteen bytes from 1213; 1213 + 13 = 1226.
            return CachedStrings[355] ?? DecodeString(355, 1213, 13);
        }
        public static string GetString356() {
            return CachedStrings[356] ?? DecodeString(356, 1226, 2);
        }
        public static string GetString357() {
            return CachedStrings[357] ?? DecodeString(357, 1228, 12);
        }
        public static string GetString358() {
            return CachedStrings[358] ?? DecodeString(358, 1240, 5);
        }
        public static string GetString359() {
            return CachedStrings[359] ?? DecodeString(359, 1245, 2);
        }
        public static string GetString360() {
            return CachedStrings[360] ?? DecodeString(360, 1247, 7);
        }
        public static string GetString361() {
            // Eighteen bytes from 1254 to 1271; 1254 + 18 = 1272.
            return CachedStrings[361] ?? DecodeString(361, 1254, 18);
        }
        public static string GetString362() {
            return CachedStrings[362] ?? DecodeString(362, 1272, 4);
        }
        public static string GetString363() {
            return CachedStrings[363] ?? DecodeString(363, 1276, 1);
        }
        public static string GetString364() {
            return CachedStrings[364] ?? DecodeString(364, 1277, 2);
        }
        public static string GetString365() {
            return CachedStrings[365] ?? DecodeString(365, 1279, 6);
        }
        public static string GetString366() {
            return CachedStrings[366] ?? DecodeString(366, 1285, 3);
        }
        public static string GetString367() {
            // Thirty-eight bytes from 1288 to 1325, the longest slice in the table; 1288 + 38 =
            // 1326.
            return CachedStrings[367] ?? DecodeString(367, 1288, 38);
        }
        public static string GetString368() {
            // Twenty bytes at 1326, then twenty-two at 1346, so 1346 + 22 = 1368.
            return CachedStrings[368] ?? DecodeString(368, 1326, 20);
        }
        public static string GetString369() {
            return CachedStrings[369] ?? DecodeString(369, 1346, 22);
        }
        public static string GetString370() {
            return CachedStrings[370] ?? DecodeString(370, 1368, 1);
        }
        public static string GetString371() {
            return CachedStrings[371] ?? DecodeString(371, 1369, 4);
        }
        public static string GetString372() {
            // Nineteen bytes at 1373, after the one-byte slice at 1368 and the four-byte slice at
            // 1369; 1373 + 19 = 1392.
            return CachedStrings[372] ?? DecodeString(372, 1373, 19);
        }
        public static string GetString373() {
            return CachedStrings[373] ?? DecodeString(373, 1392, 8);
        }
        public static string GetString374() {
            return CachedStrings[374] ?? DecodeString(374, 1400, 5);
        }
        public static string GetString375() {
            return CachedStrings[375] ?? DecodeString(375, 1405, 4);
        }
        public static string GetString376() {
            // Eight bytes at 1409; 1409 + 8 = 1417.
            return CachedStrings[376] ?? DecodeString(376, 1409, 8);
        }
        public static string GetString377() {
            return CachedStrings[377] ?? DecodeString(377, 1417, 3);
        }
        public static string GetString378() {
            return CachedStrings[378] ?? DecodeString(378, 1420, 4);
        }
        public static string GetString379() {
            return CachedStrings[379] ?? DecodeString(379, 1424, 2);
        }
        public static string GetString380() {
            return CachedStrings[380] ?? DecodeString(380, 1426, 5);
        }
        public static string GetString381() {
            // Seven bytes from 1431; 1431 + 7 = 1438, the last offset in the table.
            return CachedStrings[381] ?? DecodeString(381, 1431, 7);
        }
        public static string GetString382() {
            // Final slice, bytes 1438 to 1444; 1438 + 7 = 1445 is the minimum length EncodedBytes
            // needs, and index 382 is why CachedStrings needs at least 383 slots.
            return CachedStrings[382] ?? DecodeString(382, 1438, 7);
        }
    }
}
