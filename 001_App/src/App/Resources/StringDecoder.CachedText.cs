/*
 * Returns built-in texts 383 through 756, one static, parameterless accessor per number, so
 * callers need no instance. Each accessor reads CachedStrings at its own number and, only when
 * that slot holds null, returns whatever DecodeString yields for the same number plus two further
 * integers. The integer pairs form one unbroken chain: every call's second argument equals the
 * previous call's second plus third, so the 374 pairs climb from 1445 to 8492 with no gap or
 * overlap between neighbours. No accessor calls another, so they can be used in any order; the
 * only state they share is CachedStrings and whatever DecodeString relies on.
 */
namespace App.Resources
{
	internal partial class StringDecoder
	{
		/// <summary>
		/// CachedText383 opens the chain. It returns CachedStrings[383] when that is not null, and
		/// otherwise the result of DecodeString(383, 1445, 3). Since 1445 + 3 = 1448, the next
		/// accessor's second argument is 1448.
		/// </summary>
		public static string CachedText383()
		{
			// The ?? operator tests for null only, so any non-null cached value, even an empty
			// string, comes back without the DecodeString call on the right ever being evaluated.
			return CachedStrings[383] ?? DecodeString(383, 1445, 3);
		}

		/// <summary>
		/// Follows the chain rule: 1448 + 7 = 1455, which is exactly the second argument
		/// CachedText385 passes. Changing either number here without moving every later pair by the
		/// same amount would break the run.
		/// </summary>
		public static string CachedText384()
		{
			// The first argument always equals the index read from CachedStrings, here 384 in both
			// places. Every accessor keeps the two equal, so a copied accessor needs both changed
			// together.
			return CachedStrings[384] ?? DecodeString(384, 1448, 7);
		}

		public static string CachedText385()
		{
			// When slot 385 is null, the value from DecodeString is returned directly; this method
			// stores nothing in CachedStrings itself.
			return CachedStrings[385] ?? DecodeString(385, 1455, 8);
		}

		public static string CachedText386()
		{
			return CachedStrings[386] ?? DecodeString(386, 1463, 7);
		}

		public static string CachedText387()
		{
			return CachedStrings[387] ?? DecodeString(387, 1470, 4);
		}

		public static string CachedText388()
		{
			return CachedStrings[388] ?? DecodeString(388, 1474, 5);
		}

		/// <summary>
		/// Third argument 3 here: 1479 + 3 = 1482, the second argument of CachedText390.
		/// </summary>
		public static string CachedText389()
		{
			return CachedStrings[389] ?? DecodeString(389, 1479, 3);
		}

		public static string CachedText390()
		{
			return CachedStrings[390] ?? DecodeString(390, 1482, 4);
		}

		public static string CachedText391()
		{
			return CachedStrings[391] ?? DecodeString(391, 1486, 6);
		}

		public static string CachedText392()
		{
			return CachedStrings[392] ?? DecodeString(392, 1492, 6);
		}

		/// <summary>
		/// First long entry in the run: 1498 + 48 = 1546, and CachedText394 continues from there
		/// with 1546 + 30 = 1576 for CachedText395.
		/// </summary>
		public static string CachedText393()
		{
			return CachedStrings[393] ?? DecodeString(393, 1498, 48);
		}

		public static string CachedText394()
		{
			return CachedStrings[394] ?? DecodeString(394, 1546, 30);
		}

		public static string CachedText395()
		{
			return CachedStrings[395] ?? DecodeString(395, 1576, 4);
		}

		public static string CachedText396()
		{
			return CachedStrings[396] ?? DecodeString(396, 1580, 5);
		}

		/// <summary>
		/// Two large neighbours: 1585 + 24 = 1609 for CachedText398, then 1609 + 23 = 1632 for
		/// CachedText399.
		/// </summary>
		public static string CachedText397()
		{
			return CachedStrings[397] ?? DecodeString(397, 1585, 24);
		}

		public static string CachedText398()
		{
			return CachedStrings[398] ?? DecodeString(398, 1609, 23);
		}

		public static string CachedText399()
		{
			return CachedStrings[399] ?? DecodeString(399, 1632, 26);
		}

		public static string CachedText400()
		{
			return CachedStrings[400] ?? DecodeString(400, 1658, 5);
		}

		/// <summary>
		/// Its third argument is 1, the smallest in the run, so the next second argument is only
		/// one higher: 1663 + 1 = 1664 in CachedText402.
		/// </summary>
		public static string CachedText401()
		{
			return CachedStrings[401] ?? DecodeString(401, 1663, 1);
		}

		public static string CachedText402()
		{
			return CachedStrings[402] ?? DecodeString(402, 1664, 4);
		}

		public static string CachedText403()
		{
			return CachedStrings[403] ?? DecodeString(403, 1668, 5);
		}

		public static string CachedText404()
		{
			return CachedStrings[404] ?? DecodeString(404, 1673, 6);
		}

		public static string CachedText405()
		{
			return CachedStrings[405] ?? DecodeString(405, 1679, 4);
		}

		public static string CachedText406()
		{
			return CachedStrings[406] ?? DecodeString(406, 1683, 6);
		}

		public static string CachedText407()
		{
			return CachedStrings[407] ?? DecodeString(407, 1689, 6);
		}

		public static string CachedText408()
		{
			return CachedStrings[408] ?? DecodeString(408, 1695, 5);
		}

		/// <summary>
		/// Two sevens in a row: 1700 + 7 = 1707 for CachedText410, then 1707 + 7 = 1714 for
		/// CachedText411.
		/// </summary>
		public static string CachedText409()
		{
			return CachedStrings[409] ?? DecodeString(409, 1700, 7);
		}

		public static string CachedText410()
		{
			return CachedStrings[410] ?? DecodeString(410, 1707, 7);
		}

		public static string CachedText411()
		{
			return CachedStrings[411] ?? DecodeString(411, 1714, 6);
		}

		public static string CachedText412()
		{
			return CachedStrings[412] ?? DecodeString(412, 1720, 6);
		}

		public static string CachedText413()
		{
			return CachedStrings[413] ?? DecodeString(413, 1726, 7);
		}

		public static string CachedText414()
		{
			return CachedStrings[414] ?? DecodeString(414, 1733, 7);
		}

		public static string CachedText415()
		{
			return CachedStrings[415] ?? DecodeString(415, 1740, 6);
		}

		public static string CachedText416()
		{
			return CachedStrings[416] ?? DecodeString(416, 1746, 6);
		}

		public static string CachedText417()
		{
			return CachedStrings[417] ?? DecodeString(417, 1752, 7);
		}

		public static string CachedText418()
		{
			return CachedStrings[418] ?? DecodeString(418, 1759, 7);
		}

		/// <summary>
		/// 1766 + 28 = 1794, which is where CachedText420 continues the chain.
		/// </summary>
		public static string CachedText419()
		{
			return CachedStrings[419] ?? DecodeString(419, 1766, 28);
		}

		/// <summary>
		/// One of the larger third arguments before 500: 1794 + 86 = 1880, the second argument of
		/// CachedText421.
		/// </summary>
		public static string CachedText420()
		{
			return CachedStrings[420] ?? DecodeString(420, 1794, 86);
		}

		public static string CachedText421()
		{
			return CachedStrings[421] ?? DecodeString(421, 1880, 21);
		}

		public static string CachedText422()
		{
			return CachedStrings[422] ?? DecodeString(422, 1901, 26);
		}

		public static string CachedText423()
		{
			return CachedStrings[423] ?? DecodeString(423, 1927, 20);
		}

		public static string CachedText424()
		{
			return CachedStrings[424] ?? DecodeString(424, 1947, 19);
		}

		public static string CachedText425()
		{
			return CachedStrings[425] ?? DecodeString(425, 1966, 22);
		}

		public static string CachedText426()
		{
			return CachedStrings[426] ?? DecodeString(426, 1988, 21);
		}

		/// <summary>
		/// 2009 + 17 = 2026 for CachedText428, after which 13, 14 and 16 bring the chain to 2069
		/// for CachedText431.
		/// </summary>
		public static string CachedText427()
		{
			return CachedStrings[427] ?? DecodeString(427, 2009, 17);
		}

		public static string CachedText428()
		{
			return CachedStrings[428] ?? DecodeString(428, 2026, 13);
		}

		public static string CachedText429()
		{
			return CachedStrings[429] ?? DecodeString(429, 2039, 14);
		}

		public static string CachedText430()
		{
			return CachedStrings[430] ?? DecodeString(430, 2053, 16);
		}

		/// <summary>
		/// CachedText431 through CachedText439 all pass 4 as the third argument, so their second
		/// arguments climb in steps of four from 2069 to 2101, and 2101 + 4 = 2105 is what
		/// CachedText440 uses.
		/// </summary>
		public static string CachedText431()
		{
			return CachedStrings[431] ?? DecodeString(431, 2069, 4);
		}

		public static string CachedText432()
		{
			return CachedStrings[432] ?? DecodeString(432, 2073, 4);
		}

		public static string CachedText433()
		{
			return CachedStrings[433] ?? DecodeString(433, 2077, 4);
		}

		public static string CachedText434()
		{
			return CachedStrings[434] ?? DecodeString(434, 2081, 4);
		}

		public static string CachedText435()
		{
			return CachedStrings[435] ?? DecodeString(435, 2085, 4);
		}

		public static string CachedText436()
		{
			return CachedStrings[436] ?? DecodeString(436, 2089, 4);
		}

		public static string CachedText437()
		{
			return CachedStrings[437] ?? DecodeString(437, 2093, 4);
		}

		public static string CachedText438()
		{
			return CachedStrings[438] ?? DecodeString(438, 2097, 4);
		}

		public static string CachedText439()
		{
			return CachedStrings[439] ?? DecodeString(439, 2101, 4);
		}

		/// <summary>
		/// 2105 + 49 = 2154 for CachedText441, whose 4 then gives 2158 for CachedText442.
		/// </summary>
		public static string CachedText440()
		{
			return CachedStrings[440] ?? DecodeString(440, 2105, 49);
		}

		public static string CachedText441()
		{
			return CachedStrings[441] ?? DecodeString(441, 2154, 4);
		}

		/// <summary>
		/// 2158 + 54 = 2212, the second argument shared by no other call but CachedText443.
		/// </summary>
		public static string CachedText442()
		{
			return CachedStrings[442] ?? DecodeString(442, 2158, 54);
		}

		public static string CachedText443()
		{
			return CachedStrings[443] ?? DecodeString(443, 2212, 4);
		}

		public static string CachedText444()
		{
			return CachedStrings[444] ?? DecodeString(444, 2216, 4);
		}

		public static string CachedText445()
		{
			return CachedStrings[445] ?? DecodeString(445, 2220, 17);
		}

		/// <summary>
		/// Consecutive larger entries: 2237 + 36 = 2273 here, then 2273 + 37 = 2310 in
		/// CachedText447.
		/// </summary>
		public static string CachedText446()
		{
			return CachedStrings[446] ?? DecodeString(446, 2237, 36);
		}

		public static string CachedText447()
		{
			return CachedStrings[447] ?? DecodeString(447, 2273, 37);
		}

		public static string CachedText448()
		{
			return CachedStrings[448] ?? DecodeString(448, 2310, 19);
		}

		public static string CachedText449()
		{
			return CachedStrings[449] ?? DecodeString(449, 2329, 32);
		}

		public static string CachedText450()
		{
			return CachedStrings[450] ?? DecodeString(450, 2361, 12);
		}

		public static string CachedText451()
		{
			return CachedStrings[451] ?? DecodeString(451, 2373, 9);
		}

		public static string CachedText452()
		{
			return CachedStrings[452] ?? DecodeString(452, 2382, 10);
		}

		/// <summary>
		/// 2392 + 42 = 2434, and CachedText454 follows with 2434 + 70 = 2504.
		/// </summary>
		public static string CachedText453()
		{
			return CachedStrings[453] ?? DecodeString(453, 2392, 42);
		}

		public static string CachedText454()
		{
			return CachedStrings[454] ?? DecodeString(454, 2434, 70);
		}

		/// <summary>
		/// Two equal third arguments: 2504 + 22 = 2526 here and 2526 + 22 = 2548 in CachedText456.
		/// </summary>
		public static string CachedText455()
		{
			return CachedStrings[455] ?? DecodeString(455, 2504, 22);
		}

		public static string CachedText456()
		{
			return CachedStrings[456] ?? DecodeString(456, 2526, 22);
		}

		public static string CachedText457()
		{
			return CachedStrings[457] ?? DecodeString(457, 2548, 43);
		}

		public static string CachedText458()
		{
			return CachedStrings[458] ?? DecodeString(458, 2591, 44);
		}

		public static string CachedText459()
		{
			return CachedStrings[459] ?? DecodeString(459, 2635, 8);
		}

		/// <summary>
		/// 2643 + 83 = 2726 for CachedText461, which adds 72 to reach 2798.
		/// </summary>
		public static string CachedText460()
		{
			return CachedStrings[460] ?? DecodeString(460, 2643, 83);
		}

		public static string CachedText461()
		{
			return CachedStrings[461] ?? DecodeString(461, 2726, 72);
		}

		public static string CachedText462()
		{
			return CachedStrings[462] ?? DecodeString(462, 2798, 33);
		}

		public static string CachedText463()
		{
			return CachedStrings[463] ?? DecodeString(463, 2831, 12);
		}

		public static string CachedText464()
		{
			return CachedStrings[464] ?? DecodeString(464, 2843, 16);
		}

		public static string CachedText465()
		{
			return CachedStrings[465] ?? DecodeString(465, 2859, 4);
		}

		public static string CachedText466()
		{
			return CachedStrings[466] ?? DecodeString(466, 2863, 46);
		}

		/// <summary>
		/// 2909 + 67 = 2976; CachedText468 then adds 47 to reach 3023.
		/// </summary>
		public static string CachedText467()
		{
			return CachedStrings[467] ?? DecodeString(467, 2909, 67);
		}

		public static string CachedText468()
		{
			return CachedStrings[468] ?? DecodeString(468, 2976, 47);
		}

		public static string CachedText469()
		{
			return CachedStrings[469] ?? DecodeString(469, 3023, 11);
		}

		public static string CachedText470()
		{
			return CachedStrings[470] ?? DecodeString(470, 3034, 46);
		}

		public static string CachedText471()
		{
			return CachedStrings[471] ?? DecodeString(471, 3080, 11);
		}

		public static string CachedText472()
		{
			return CachedStrings[472] ?? DecodeString(472, 3091, 15);
		}

		public static string CachedText473()
		{
			return CachedStrings[473] ?? DecodeString(473, 3106, 31);
		}

		public static string CachedText474()
		{
			return CachedStrings[474] ?? DecodeString(474, 3137, 19);
		}

		public static string CachedText475()
		{
			return CachedStrings[475] ?? DecodeString(475, 3156, 20);
		}

		public static string CachedText476()
		{
			return CachedStrings[476] ?? DecodeString(476, 3176, 15);
		}

		public static string CachedText477()
		{
			return CachedStrings[477] ?? DecodeString(477, 3191, 19);
		}

		public static string CachedText478()
		{
			return CachedStrings[478] ?? DecodeString(478, 3210, 18);
		}

		/// <summary>
		/// 3228 + 34 = 3262, the second argument of CachedText480.
		/// </summary>
		public static string CachedText479()
		{
			return CachedStrings[479] ?? DecodeString(479, 3228, 34);
		}

		public static string CachedText480()
		{
			return CachedStrings[480] ?? DecodeString(480, 3262, 19);
		}

		/// <summary>
		/// Third argument 1 again: 3281 + 1 = 3282 for CachedText482.
		/// </summary>
		public static string CachedText481()
		{
			return CachedStrings[481] ?? DecodeString(481, 3281, 1);
		}

		public static string CachedText482()
		{
			return CachedStrings[482] ?? DecodeString(482, 3282, 21);
		}

		/// <summary>
		/// Third argument 2: 3303 + 2 = 3305 for CachedText484.
		/// </summary>
		public static string CachedText483()
		{
			return CachedStrings[483] ?? DecodeString(483, 3303, 2);
		}

		public static string CachedText484()
		{
			return CachedStrings[484] ?? DecodeString(484, 3305, 8);
		}

		public static string CachedText485()
		{
			return CachedStrings[485] ?? DecodeString(485, 3313, 13);
		}

		public static string CachedText486()
		{
			return CachedStrings[486] ?? DecodeString(486, 3326, 29);
		}

		public static string CachedText487()
		{
			return CachedStrings[487] ?? DecodeString(487, 3355, 15);
		}

		public static string CachedText488()
		{
			return CachedStrings[488] ?? DecodeString(488, 3370, 18);
		}

		public static string CachedText489()
		{
			return CachedStrings[489] ?? DecodeString(489, 3388, 15);
		}

		public static string CachedText490()
		{
			return CachedStrings[490] ?? DecodeString(490, 3403, 11);
		}

		public static string CachedText491()
		{
			return CachedStrings[491] ?? DecodeString(491, 3414, 19);
		}

		public static string CachedText492()
		{
			return CachedStrings[492] ?? DecodeString(492, 3433, 14);
		}

		public static string CachedText493()
		{
			return CachedStrings[493] ?? DecodeString(493, 3447, 12);
		}

		public static string CachedText494()
		{
			return CachedStrings[494] ?? DecodeString(494, 3459, 48);
		}

		public static string CachedText495()
		{
			return CachedStrings[495] ?? DecodeString(495, 3507, 24);
		}

		public static string CachedText496()
		{
			return CachedStrings[496] ?? DecodeString(496, 3531, 14);
		}

		public static string CachedText497()
		{
			return CachedStrings[497] ?? DecodeString(497, 3545, 12);
		}

		public static string CachedText498()
		{
			return CachedStrings[498] ?? DecodeString(498, 3557, 46);
		}

		/// <summary>
		/// 3603 + 69 = 3672, then CachedText500 adds 54 to reach 3726.
		/// </summary>
		public static string CachedText499()
		{
			return CachedStrings[499] ?? DecodeString(499, 3603, 69);
		}

		public static string CachedText500()
		{
			return CachedStrings[500] ?? DecodeString(500, 3672, 54);
		}

		/// <summary>
		/// 3726 + 57 = 3783, after which CachedText502 adds only 3.
		/// </summary>
		public static string CachedText501()
		{
			return CachedStrings[501] ?? DecodeString(501, 3726, 57);
		}

		public static string CachedText502()
		{
			return CachedStrings[502] ?? DecodeString(502, 3783, 3);
		}

		public static string CachedText503()
		{
			return CachedStrings[503] ?? DecodeString(503, 3786, 19);
		}

		public static string CachedText504()
		{
			return CachedStrings[504] ?? DecodeString(504, 3805, 12);
		}

		public static string CachedText505()
		{
			return CachedStrings[505] ?? DecodeString(505, 3817, 14);
		}

		public static string CachedText506()
		{
			return CachedStrings[506] ?? DecodeString(506, 3831, 9);
		}

		public static string CachedText507()
		{
			return CachedStrings[507] ?? DecodeString(507, 3840, 19);
		}

		public static string CachedText508()
		{
			return CachedStrings[508] ?? DecodeString(508, 3859, 5);
		}

		public static string CachedText509()
		{
			return CachedStrings[509] ?? DecodeString(509, 3864, 8);
		}

		/// <summary>
		/// Third argument 145, the largest so far: 3872 + 145 = 4017 for CachedText511.
		/// </summary>
		public static string CachedText510()
		{
			return CachedStrings[510] ?? DecodeString(510, 3872, 145);
		}

		/// <summary>
		/// 4017 + 79 = 4096, the second argument of CachedText512.
		/// </summary>
		public static string CachedText511()
		{
			return CachedStrings[511] ?? DecodeString(511, 4017, 79);
		}

		/// <summary>
		/// 4096 + 217 = 4313 for CachedText513, one of the widest steps in the chain.
		/// </summary>
		public static string CachedText512()
		{
			return CachedStrings[512] ?? DecodeString(512, 4096, 217);
		}

		public static string CachedText513()
		{
			return CachedStrings[513] ?? DecodeString(513, 4313, 17);
		}

		public static string CachedText514()
		{
			return CachedStrings[514] ?? DecodeString(514, 4330, 6);
		}

		public static string CachedText515()
		{
			return CachedStrings[515] ?? DecodeString(515, 4336, 44);
		}

		public static string CachedText516()
		{
			return CachedStrings[516] ?? DecodeString(516, 4380, 14);
		}

		public static string CachedText517()
		{
			return CachedStrings[517] ?? DecodeString(517, 4394, 16);
		}

		public static string CachedText518()
		{
			return CachedStrings[518] ?? DecodeString(518, 4410, 24);
		}

		public static string CachedText519()
		{
			return CachedStrings[519] ?? DecodeString(519, 4434, 15);
		}

		public static string CachedText520()
		{
			return CachedStrings[520] ?? DecodeString(520, 4449, 19);
		}

		public static string CachedText521()
		{
			return CachedStrings[521] ?? DecodeString(521, 4468, 20);
		}

		public static string CachedText522()
		{
			return CachedStrings[522] ?? DecodeString(522, 4488, 6);
		}

		/// <summary>
		/// Two equal steps: 4494 + 56 = 4550 here, and 4550 + 56 = 4606 in CachedText524.
		/// </summary>
		public static string CachedText523()
		{
			return CachedStrings[523] ?? DecodeString(523, 4494, 56);
		}

		public static string CachedText524()
		{
			return CachedStrings[524] ?? DecodeString(524, 4550, 56);
		}

		/// <summary>
		/// 370 is the largest third argument anywhere in the run: 4606 + 370 = 4976, the second
		/// argument of CachedText526.
		/// </summary>
		public static string CachedText525()
		{
			return CachedStrings[525] ?? DecodeString(525, 4606, 370);
		}

		public static string CachedText526()
		{
			return CachedStrings[526] ?? DecodeString(526, 4976, 65);
		}

		/// <summary>
		/// Three wide steps in a row: 5041 + 171 = 5212, 5212 + 173 = 5385 and 5385 + 200 = 5585
		/// across CachedText527 to CachedText529.
		/// </summary>
		public static string CachedText527()
		{
			return CachedStrings[527] ?? DecodeString(527, 5041, 171);
		}

		public static string CachedText528()
		{
			return CachedStrings[528] ?? DecodeString(528, 5212, 173);
		}

		public static string CachedText529()
		{
			return CachedStrings[529] ?? DecodeString(529, 5385, 200);
		}

		/// <summary>
		/// 5585 + 106 = 5691, where CachedText531 adds just 1.
		/// </summary>
		public static string CachedText530()
		{
			return CachedStrings[530] ?? DecodeString(530, 5585, 106);
		}

		/// <summary>
		/// Third argument 1: 5691 + 1 = 5692 for CachedText532.
		/// </summary>
		public static string CachedText531()
		{
			return CachedStrings[531] ?? DecodeString(531, 5691, 1);
		}

		public static string CachedText532()
		{
			return CachedStrings[532] ?? DecodeString(532, 5692, 49);
		}

		/// <summary>
		/// 5741 + 140 = 5881 here, then CachedText534 adds 117 to reach 5998.
		/// </summary>
		public static string CachedText533()
		{
			return CachedStrings[533] ?? DecodeString(533, 5741, 140);
		}

		public static string CachedText534()
		{
			return CachedStrings[534] ?? DecodeString(534, 5881, 117);
		}

		public static string CachedText535()
		{
			return CachedStrings[535] ?? DecodeString(535, 5998, 28);
		}

		public static string CachedText536()
		{
			return CachedStrings[536] ?? DecodeString(536, 6026, 24);
		}

		public static string CachedText537()
		{
			return CachedStrings[537] ?? DecodeString(537, 6050, 17);
		}

		/// <summary>
		/// 6067 + 100 = 6167 for CachedText539.
		/// </summary>
		public static string CachedText538()
		{
			return CachedStrings[538] ?? DecodeString(538, 6067, 100);
		}

		public static string CachedText539()
		{
			return CachedStrings[539] ?? DecodeString(539, 6167, 8);
		}

		public static string CachedText540()
		{
			return CachedStrings[540] ?? DecodeString(540, 6175, 82);
		}

		/// <summary>
		/// 6257 + 224 = 6481, the second widest step after CachedText525's 370.
		/// </summary>
		public static string CachedText541()
		{
			return CachedStrings[541] ?? DecodeString(541, 6257, 224);
		}

		public static string CachedText542()
		{
			return CachedStrings[542] ?? DecodeString(542, 6481, 11);
		}

		public static string CachedText543()
		{
			return CachedStrings[543] ?? DecodeString(543, 6492, 20);
		}

		public static string CachedText544()
		{
			return CachedStrings[544] ?? DecodeString(544, 6512, 30);
		}

		public static string CachedText545()
		{
			return CachedStrings[545] ?? DecodeString(545, 6542, 22);
		}

		public static string CachedText546()
		{
			return CachedStrings[546] ?? DecodeString(546, 6564, 21);
		}

		public static string CachedText547()
		{
			return CachedStrings[547] ?? DecodeString(547, 6585, 3);
		}

		public static string CachedText548()
		{
			return CachedStrings[548] ?? DecodeString(548, 6588, 9);
		}

		public static string CachedText549()
		{
			return CachedStrings[549] ?? DecodeString(549, 6597, 4);
		}

		/// <summary>
		/// CachedText550 through CachedText555 all pass 3, so their second arguments go 6601, 6604,
		/// 6607, 6610, 6613, 6616, and 6616 + 3 = 6619 for CachedText556.
		/// </summary>
		public static string CachedText550()
		{
			return CachedStrings[550] ?? DecodeString(550, 6601, 3);
		}

		public static string CachedText551()
		{
			return CachedStrings[551] ?? DecodeString(551, 6604, 3);
		}

		public static string CachedText552()
		{
			return CachedStrings[552] ?? DecodeString(552, 6607, 3);
		}

		public static string CachedText553()
		{
			return CachedStrings[553] ?? DecodeString(553, 6610, 3);
		}

		public static string CachedText554()
		{
			return CachedStrings[554] ?? DecodeString(554, 6613, 3);
		}

		public static string CachedText555()
		{
			return CachedStrings[555] ?? DecodeString(555, 6616, 3);
		}

		public static string CachedText556()
		{
			return CachedStrings[556] ?? DecodeString(556, 6619, 16);
		}

		/// <summary>
		/// Third argument 2: 6635 + 2 = 6637 for CachedText558.
		/// </summary>
		public static string CachedText557()
		{
			return CachedStrings[557] ?? DecodeString(557, 6635, 2);
		}

		public static string CachedText558()
		{
			return CachedStrings[558] ?? DecodeString(558, 6637, 28);
		}

		public static string CachedText559()
		{
			return CachedStrings[559] ?? DecodeString(559, 6665, 4);
		}

		/// <summary>
		/// Another 2: 6669 + 2 = 6671, then CachedText561 adds 20 to reach 6691.
		/// </summary>
		public static string CachedText560()
		{
			return CachedStrings[560] ?? DecodeString(560, 6669, 2);
		}

		public static string CachedText561()
		{
			return CachedStrings[561] ?? DecodeString(561, 6671, 20);
		}

		public static string CachedText562()
		{
			return CachedStrings[562] ?? DecodeString(562, 6691, 3);
		}

		public static string CachedText563()
		{
			return CachedStrings[563] ?? DecodeString(563, 6694, 3);
		}

		public static string CachedText564()
		{
			return CachedStrings[564] ?? DecodeString(564, 6697, 27);
		}

		public static string CachedText565()
		{
			return CachedStrings[565] ?? DecodeString(565, 6724, 3);
		}

		public static string CachedText566()
		{
			return CachedStrings[566] ?? DecodeString(566, 6727, 9);
		}

		public static string CachedText567()
		{
			return CachedStrings[567] ?? DecodeString(567, 6736, 3);
		}

		public static string CachedText568()
		{
			return CachedStrings[568] ?? DecodeString(568, 6739, 14);
		}

		/// <summary>
		/// CachedText569 to CachedText571 each pass 3, stepping 6753, 6756, 6759, and 6759 + 3 =
		/// 6762 for CachedText572.
		/// </summary>
		public static string CachedText569()
		{
			return CachedStrings[569] ?? DecodeString(569, 6753, 3);
		}

		public static string CachedText570()
		{
			return CachedStrings[570] ?? DecodeString(570, 6756, 3);
		}

		public static string CachedText571()
		{
			return CachedStrings[571] ?? DecodeString(571, 6759, 3);
		}

		public static string CachedText572()
		{
			return CachedStrings[572] ?? DecodeString(572, 6762, 24);
		}

		/// <summary>
		/// Third argument 2: 6786 + 2 = 6788 for CachedText574.
		/// </summary>
		public static string CachedText573()
		{
			return CachedStrings[573] ?? DecodeString(573, 6786, 2);
		}

		public static string CachedText574()
		{
			return CachedStrings[574] ?? DecodeString(574, 6788, 11);
		}

		public static string CachedText575()
		{
			return CachedStrings[575] ?? DecodeString(575, 6799, 3);
		}

		public static string CachedText576()
		{
			return CachedStrings[576] ?? DecodeString(576, 6802, 10);
		}

		public static string CachedText577()
		{
			return CachedStrings[577] ?? DecodeString(577, 6812, 3);
		}

		public static string CachedText578()
		{
			return CachedStrings[578] ?? DecodeString(578, 6815, 3);
		}

		public static string CachedText579()
		{
			return CachedStrings[579] ?? DecodeString(579, 6818, 4);
		}

		public static string CachedText580()
		{
			return CachedStrings[580] ?? DecodeString(580, 6822, 3);
		}

		public static string CachedText581()
		{
			return CachedStrings[581] ?? DecodeString(581, 6825, 18);
		}

		public static string CachedText582()
		{
			return CachedStrings[582] ?? DecodeString(582, 6843, 4);
		}

		public static string CachedText583()
		{
			return CachedStrings[583] ?? DecodeString(583, 6847, 3);
		}

		public static string CachedText584()
		{
			return CachedStrings[584] ?? DecodeString(584, 6850, 3);
		}

		/// <summary>
		/// 6853 + 24 = 6877, where CachedText586 adds 3.
		/// </summary>
		public static string CachedText585()
		{
			return CachedStrings[585] ?? DecodeString(585, 6853, 24);
		}

		public static string CachedText586()
		{
			return CachedStrings[586] ?? DecodeString(586, 6877, 3);
		}

		public static string CachedText587()
		{
			return CachedStrings[587] ?? DecodeString(587, 6880, 21);
		}

		public static string CachedText588()
		{
			return CachedStrings[588] ?? DecodeString(588, 6901, 3);
		}

		public static string CachedText589()
		{
			return CachedStrings[589] ?? DecodeString(589, 6904, 24);
		}

		/// <summary>
		/// CachedText590 through CachedText595 pass 3 six times over, so the second arguments run
		/// from 6928 to 6943 and 6943 + 3 = 6946 for CachedText596.
		/// </summary>
		public static string CachedText590()
		{
			return CachedStrings[590] ?? DecodeString(590, 6928, 3);
		}

		public static string CachedText591()
		{
			return CachedStrings[591] ?? DecodeString(591, 6931, 3);
		}

		public static string CachedText592()
		{
			return CachedStrings[592] ?? DecodeString(592, 6934, 3);
		}

		public static string CachedText593()
		{
			return CachedStrings[593] ?? DecodeString(593, 6937, 3);
		}

		public static string CachedText594()
		{
			return CachedStrings[594] ?? DecodeString(594, 6940, 3);
		}

		public static string CachedText595()
		{
			return CachedStrings[595] ?? DecodeString(595, 6943, 3);
		}

		public static string CachedText596()
		{
			return CachedStrings[596] ?? DecodeString(596, 6946, 15);
		}

		public static string CachedText597()
		{
			return CachedStrings[597] ?? DecodeString(597, 6961, 3);
		}

		/// <summary>
		/// 6964 + 29 = 6993 for CachedText599.
		/// </summary>
		public static string CachedText598()
		{
			return CachedStrings[598] ?? DecodeString(598, 6964, 29);
		}

		public static string CachedText599()
		{
			return CachedStrings[599] ?? DecodeString(599, 6993, 3);
		}

		public static string CachedText600()
		{
			return CachedStrings[600] ?? DecodeString(600, 6996, 3);
		}

		public static string CachedText601()
		{
			return CachedStrings[601] ?? DecodeString(601, 6999, 15);
		}

		public static string CachedText602()
		{
			return CachedStrings[602] ?? DecodeString(602, 7014, 3);
		}

		public static string CachedText603()
		{
			return CachedStrings[603] ?? DecodeString(603, 7017, 13);
		}

		public static string CachedText604()
		{
			return CachedStrings[604] ?? DecodeString(604, 7030, 3);
		}

		public static string CachedText605()
		{
			return CachedStrings[605] ?? DecodeString(605, 7033, 26);
		}

		public static string CachedText606()
		{
			return CachedStrings[606] ?? DecodeString(606, 7059, 3);
		}

		public static string CachedText607()
		{
			return CachedStrings[607] ?? DecodeString(607, 7062, 5);
		}

		public static string CachedText608()
		{
			return CachedStrings[608] ?? DecodeString(608, 7067, 17);
		}

		public static string CachedText609()
		{
			return CachedStrings[609] ?? DecodeString(609, 7084, 3);
		}

		public static string CachedText610()
		{
			return CachedStrings[610] ?? DecodeString(610, 7087, 10);
		}

		/// <summary>
		/// CachedText611 to CachedText614 each pass 3, from 7097 to 7106, and 7106 + 3 = 7109 for
		/// CachedText615.
		/// </summary>
		public static string CachedText611()
		{
			return CachedStrings[611] ?? DecodeString(611, 7097, 3);
		}

		public static string CachedText612()
		{
			return CachedStrings[612] ?? DecodeString(612, 7100, 3);
		}

		public static string CachedText613()
		{
			return CachedStrings[613] ?? DecodeString(613, 7103, 3);
		}

		public static string CachedText614()
		{
			return CachedStrings[614] ?? DecodeString(614, 7106, 3);
		}

		public static string CachedText615()
		{
			return CachedStrings[615] ?? DecodeString(615, 7109, 9);
		}

		public static string CachedText616()
		{
			return CachedStrings[616] ?? DecodeString(616, 7118, 3);
		}

		public static string CachedText617()
		{
			return CachedStrings[617] ?? DecodeString(617, 7121, 15);
		}

		/// <summary>
		/// Third argument 2: 7136 + 2 = 7138 for CachedText619.
		/// </summary>
		public static string CachedText618()
		{
			return CachedStrings[618] ?? DecodeString(618, 7136, 2);
		}

		public static string CachedText619()
		{
			return CachedStrings[619] ?? DecodeString(619, 7138, 3);
		}

		/// <summary>
		/// 7141 + 29 = 7170, then CachedText621 adds 3 to reach 7173.
		/// </summary>
		public static string CachedText620()
		{
			return CachedStrings[620] ?? DecodeString(620, 7141, 29);
		}

		public static string CachedText621()
		{
			return CachedStrings[621] ?? DecodeString(621, 7170, 3);
		}

		public static string CachedText622()
		{
			return CachedStrings[622] ?? DecodeString(622, 7173, 15);
		}

		public static string CachedText623()
		{
			return CachedStrings[623] ?? DecodeString(623, 7188, 3);
		}

		public static string CachedText624()
		{
			return CachedStrings[624] ?? DecodeString(624, 7191, 29);
		}

		public static string CachedText625()
		{
			return CachedStrings[625] ?? DecodeString(625, 7220, 3);
		}

		/// <summary>
		/// 7223 + 28 = 7251 for CachedText627.
		/// </summary>
		public static string CachedText626()
		{
			return CachedStrings[626] ?? DecodeString(626, 7223, 28);
		}

		public static string CachedText627()
		{
			return CachedStrings[627] ?? DecodeString(627, 7251, 3);
		}

		public static string CachedText628()
		{
			return CachedStrings[628] ?? DecodeString(628, 7254, 9);
		}

		public static string CachedText629()
		{
			return CachedStrings[629] ?? DecodeString(629, 7263, 4);
		}

		public static string CachedText630()
		{
			return CachedStrings[630] ?? DecodeString(630, 7267, 3);
		}

		public static string CachedText631()
		{
			return CachedStrings[631] ?? DecodeString(631, 7270, 4);
		}

		public static string CachedText632()
		{
			return CachedStrings[632] ?? DecodeString(632, 7274, 20);
		}

		public static string CachedText633()
		{
			return CachedStrings[633] ?? DecodeString(633, 7294, 4);
		}

		public static string CachedText634()
		{
			return CachedStrings[634] ?? DecodeString(634, 7298, 3);
		}

		public static string CachedText635()
		{
			return CachedStrings[635] ?? DecodeString(635, 7301, 29);
		}

		/// <summary>
		/// Third argument 2: 7330 + 2 = 7332, then CachedText637 adds 20 to reach 7352.
		/// </summary>
		public static string CachedText636()
		{
			return CachedStrings[636] ?? DecodeString(636, 7330, 2);
		}

		public static string CachedText637()
		{
			return CachedStrings[637] ?? DecodeString(637, 7332, 20);
		}

		public static string CachedText638()
		{
			return CachedStrings[638] ?? DecodeString(638, 7352, 8);
		}

		public static string CachedText639()
		{
			return CachedStrings[639] ?? DecodeString(639, 7360, 11);
		}

		public static string CachedText640()
		{
			return CachedStrings[640] ?? DecodeString(640, 7371, 28);
		}

		public static string CachedText641()
		{
			return CachedStrings[641] ?? DecodeString(641, 7399, 4);
		}

		public static string CachedText642()
		{
			return CachedStrings[642] ?? DecodeString(642, 7403, 21);
		}

		public static string CachedText643()
		{
			return CachedStrings[643] ?? DecodeString(643, 7424, 6);
		}

		public static string CachedText644()
		{
			return CachedStrings[644] ?? DecodeString(644, 7430, 24);
		}

		public static string CachedText645()
		{
			return CachedStrings[645] ?? DecodeString(645, 7454, 3);
		}

		/// <summary>
		/// 7457 + 30 = 7487 for CachedText647.
		/// </summary>
		public static string CachedText646()
		{
			return CachedStrings[646] ?? DecodeString(646, 7457, 30);
		}

		public static string CachedText647()
		{
			return CachedStrings[647] ?? DecodeString(647, 7487, 3);
		}

		public static string CachedText648()
		{
			return CachedStrings[648] ?? DecodeString(648, 7490, 8);
		}

		public static string CachedText649()
		{
			return CachedStrings[649] ?? DecodeString(649, 7498, 3);
		}

		public static string CachedText650()
		{
			return CachedStrings[650] ?? DecodeString(650, 7501, 4);
		}

		public static string CachedText651()
		{
			return CachedStrings[651] ?? DecodeString(651, 7505, 3);
		}

		public static string CachedText652()
		{
			return CachedStrings[652] ?? DecodeString(652, 7508, 3);
		}

		public static string CachedText653()
		{
			return CachedStrings[653] ?? DecodeString(653, 7511, 3);
		}

		/// <summary>
		/// Third argument 2: 7514 + 2 = 7516 for CachedText655.
		/// </summary>
		public static string CachedText654()
		{
			return CachedStrings[654] ?? DecodeString(654, 7514, 2);
		}

		public static string CachedText655()
		{
			return CachedStrings[655] ?? DecodeString(655, 7516, 24);
		}

		public static string CachedText656()
		{
			return CachedStrings[656] ?? DecodeString(656, 7540, 4);
		}

		public static string CachedText657()
		{
			return CachedStrings[657] ?? DecodeString(657, 7544, 16);
		}

		public static string CachedText658()
		{
			return CachedStrings[658] ?? DecodeString(658, 7560, 3);
		}

		public static string CachedText659()
		{
			return CachedStrings[659] ?? DecodeString(659, 7563, 10);
		}

		public static string CachedText660()
		{
			return CachedStrings[660] ?? DecodeString(660, 7573, 3);
		}

		/// <summary>
		/// CachedText661 and CachedText662 both pass 1, so their second arguments are 7576 and
		/// 7577, and 7577 + 1 = 7578 for CachedText663.
		/// </summary>
		public static string CachedText661()
		{
			return CachedStrings[661] ?? DecodeString(661, 7576, 1);
		}

		public static string CachedText662()
		{
			return CachedStrings[662] ?? DecodeString(662, 7577, 1);
		}

		public static string CachedText663()
		{
			return CachedStrings[663] ?? DecodeString(663, 7578, 3);
		}

		public static string CachedText664()
		{
			return CachedStrings[664] ?? DecodeString(664, 7581, 3);
		}

		public static string CachedText665()
		{
			return CachedStrings[665] ?? DecodeString(665, 7584, 3);
		}

		/// <summary>
		/// Third argument 2: 7587 + 2 = 7589, then CachedText667 adds 16 to reach 7605.
		/// </summary>
		public static string CachedText666()
		{
			return CachedStrings[666] ?? DecodeString(666, 7587, 2);
		}

		public static string CachedText667()
		{
			return CachedStrings[667] ?? DecodeString(667, 7589, 16);
		}

		public static string CachedText668()
		{
			return CachedStrings[668] ?? DecodeString(668, 7605, 3);
		}

		public static string CachedText669()
		{
			return CachedStrings[669] ?? DecodeString(669, 7608, 14);
		}

		public static string CachedText670()
		{
			return CachedStrings[670] ?? DecodeString(670, 7622, 5);
		}

		public static string CachedText671()
		{
			return CachedStrings[671] ?? DecodeString(671, 7627, 3);
		}

		public static string CachedText672()
		{
			return CachedStrings[672] ?? DecodeString(672, 7630, 4);
		}

		public static string CachedText673()
		{
			return CachedStrings[673] ?? DecodeString(673, 7634, 3);
		}

		public static string CachedText674()
		{
			return CachedStrings[674] ?? DecodeString(674, 7637, 10);
		}

		public static string CachedText675()
		{
			return CachedStrings[675] ?? DecodeString(675, 7647, 3);
		}

		public static string CachedText676()
		{
			return CachedStrings[676] ?? DecodeString(676, 7650, 4);
		}

		public static string CachedText677()
		{
			return CachedStrings[677] ?? DecodeString(677, 7654, 3);
		}

		public static string CachedText678()
		{
			return CachedStrings[678] ?? DecodeString(678, 7657, 9);
		}

		public static string CachedText679()
		{
			return CachedStrings[679] ?? DecodeString(679, 7666, 3);
		}

		/// <summary>
		/// From here on, a third argument of 3 or 4 often alternates with a longer one: 7669 + 9 =
		/// 7678, then 7678 + 3 = 7681 for CachedText682.
		/// </summary>
		public static string CachedText680()
		{
			return CachedStrings[680] ?? DecodeString(680, 7669, 9);
		}

		public static string CachedText681()
		{
			return CachedStrings[681] ?? DecodeString(681, 7678, 3);
		}

		public static string CachedText682()
		{
			return CachedStrings[682] ?? DecodeString(682, 7681, 11);
		}

		public static string CachedText683()
		{
			return CachedStrings[683] ?? DecodeString(683, 7692, 3);
		}

		public static string CachedText684()
		{
			return CachedStrings[684] ?? DecodeString(684, 7695, 10);
		}

		public static string CachedText685()
		{
			return CachedStrings[685] ?? DecodeString(685, 7705, 4);
		}

		public static string CachedText686()
		{
			return CachedStrings[686] ?? DecodeString(686, 7709, 3);
		}

		public static string CachedText687()
		{
			return CachedStrings[687] ?? DecodeString(687, 7712, 9);
		}

		public static string CachedText688()
		{
			return CachedStrings[688] ?? DecodeString(688, 7721, 3);
		}

		public static string CachedText689()
		{
			return CachedStrings[689] ?? DecodeString(689, 7724, 3);
		}

		public static string CachedText690()
		{
			return CachedStrings[690] ?? DecodeString(690, 7727, 13);
		}

		public static string CachedText691()
		{
			return CachedStrings[691] ?? DecodeString(691, 7740, 4);
		}

		/// <summary>
		/// 7744 + 23 = 7767 for CachedText693.
		/// </summary>
		public static string CachedText692()
		{
			return CachedStrings[692] ?? DecodeString(692, 7744, 23);
		}

		public static string CachedText693()
		{
			return CachedStrings[693] ?? DecodeString(693, 7767, 5);
		}

		public static string CachedText694()
		{
			return CachedStrings[694] ?? DecodeString(694, 7772, 3);
		}

		/// <summary>
		/// 7775 + 27 = 7802, then CachedText696 adds 3 and CachedText697 adds 27 again, reaching
		/// 7832.
		/// </summary>
		public static string CachedText695()
		{
			return CachedStrings[695] ?? DecodeString(695, 7775, 27);
		}

		public static string CachedText696()
		{
			return CachedStrings[696] ?? DecodeString(696, 7802, 3);
		}

		public static string CachedText697()
		{
			return CachedStrings[697] ?? DecodeString(697, 7805, 27);
		}

		public static string CachedText698()
		{
			return CachedStrings[698] ?? DecodeString(698, 7832, 3);
		}

		/// <summary>
		/// 7835 + 29 = 7864 for CachedText700.
		/// </summary>
		public static string CachedText699()
		{
			return CachedStrings[699] ?? DecodeString(699, 7835, 29);
		}

		public static string CachedText700()
		{
			return CachedStrings[700] ?? DecodeString(700, 7864, 3);
		}

		public static string CachedText701()
		{
			return CachedStrings[701] ?? DecodeString(701, 7867, 8);
		}

		public static string CachedText702()
		{
			return CachedStrings[702] ?? DecodeString(702, 7875, 3);
		}

		public static string CachedText703()
		{
			return CachedStrings[703] ?? DecodeString(703, 7878, 16);
		}

		public static string CachedText704()
		{
			return CachedStrings[704] ?? DecodeString(704, 7894, 4);
		}

		public static string CachedText705()
		{
			return CachedStrings[705] ?? DecodeString(705, 7898, 24);
		}

		public static string CachedText706()
		{
			return CachedStrings[706] ?? DecodeString(706, 7922, 4);
		}

		public static string CachedText707()
		{
			return CachedStrings[707] ?? DecodeString(707, 7926, 22);
		}

		public static string CachedText708()
		{
			return CachedStrings[708] ?? DecodeString(708, 7948, 5);
		}

		/// <summary>
		/// 7953 + 30 = 7983 for CachedText710.
		/// </summary>
		public static string CachedText709()
		{
			return CachedStrings[709] ?? DecodeString(709, 7953, 30);
		}

		public static string CachedText710()
		{
			return CachedStrings[710] ?? DecodeString(710, 7983, 4);
		}

		public static string CachedText711()
		{
			return CachedStrings[711] ?? DecodeString(711, 7987, 18);
		}

		public static string CachedText712()
		{
			return CachedStrings[712] ?? DecodeString(712, 8005, 3);
		}

		public static string CachedText713()
		{
			return CachedStrings[713] ?? DecodeString(713, 8008, 30);
		}

		public static string CachedText714()
		{
			return CachedStrings[714] ?? DecodeString(714, 8038, 3);
		}

		/// <summary>
		/// 8041 + 32 = 8073, the widest step among the last fifty accessors apart from the 39 in
		/// CachedText751.
		/// </summary>
		public static string CachedText715()
		{
			return CachedStrings[715] ?? DecodeString(715, 8041, 32);
		}

		public static string CachedText716()
		{
			return CachedStrings[716] ?? DecodeString(716, 8073, 3);
		}

		public static string CachedText717()
		{
			return CachedStrings[717] ?? DecodeString(717, 8076, 24);
		}

		public static string CachedText718()
		{
			return CachedStrings[718] ?? DecodeString(718, 8100, 3);
		}

		/// <summary>
		/// 8103 + 31 = 8134 for CachedText720.
		/// </summary>
		public static string CachedText719()
		{
			return CachedStrings[719] ?? DecodeString(719, 8103, 31);
		}

		public static string CachedText720()
		{
			return CachedStrings[720] ?? DecodeString(720, 8134, 3);
		}

		public static string CachedText721()
		{
			return CachedStrings[721] ?? DecodeString(721, 8137, 9);
		}

		public static string CachedText722()
		{
			return CachedStrings[722] ?? DecodeString(722, 8146, 3);
		}

		public static string CachedText723()
		{
			return CachedStrings[723] ?? DecodeString(723, 8149, 9);
		}

		public static string CachedText724()
		{
			return CachedStrings[724] ?? DecodeString(724, 8158, 3);
		}

		public static string CachedText725()
		{
			return CachedStrings[725] ?? DecodeString(725, 8161, 10);
		}

		public static string CachedText726()
		{
			return CachedStrings[726] ?? DecodeString(726, 8171, 3);
		}

		/// <summary>
		/// 8174 + 9 = 8183, then CachedText728 adds 4 to reach 8187.
		/// </summary>
		public static string CachedText727()
		{
			return CachedStrings[727] ?? DecodeString(727, 8174, 9);
		}

		public static string CachedText728()
		{
			return CachedStrings[728] ?? DecodeString(728, 8183, 4);
		}

		public static string CachedText729()
		{
			return CachedStrings[729] ?? DecodeString(729, 8187, 10);
		}

		public static string CachedText730()
		{
			return CachedStrings[730] ?? DecodeString(730, 8197, 3);
		}

		public static string CachedText731()
		{
			return CachedStrings[731] ?? DecodeString(731, 8200, 9);
		}

		public static string CachedText732()
		{
			return CachedStrings[732] ?? DecodeString(732, 8209, 4);
		}

		public static string CachedText733()
		{
			return CachedStrings[733] ?? DecodeString(733, 8213, 10);
		}

		/// <summary>
		/// Third argument 2: 8223 + 2 = 8225 for CachedText735.
		/// </summary>
		public static string CachedText734()
		{
			return CachedStrings[734] ?? DecodeString(734, 8223, 2);
		}

		public static string CachedText735()
		{
			return CachedStrings[735] ?? DecodeString(735, 8225, 18);
		}

		public static string CachedText736()
		{
			return CachedStrings[736] ?? DecodeString(736, 8243, 3);
		}

		public static string CachedText737()
		{
			return CachedStrings[737] ?? DecodeString(737, 8246, 19);
		}

		public static string CachedText738()
		{
			return CachedStrings[738] ?? DecodeString(738, 8265, 3);
		}

		public static string CachedText739()
		{
			return CachedStrings[739] ?? DecodeString(739, 8268, 17);
		}

		public static string CachedText740()
		{
			return CachedStrings[740] ?? DecodeString(740, 8285, 4);
		}

		/// <summary>
		/// 8289 + 18 = 8307 for CachedText742.
		/// </summary>
		public static string CachedText741()
		{
			return CachedStrings[741] ?? DecodeString(741, 8289, 18);
		}

		public static string CachedText742()
		{
			return CachedStrings[742] ?? DecodeString(742, 8307, 3);
		}

		public static string CachedText743()
		{
			return CachedStrings[743] ?? DecodeString(743, 8310, 24);
		}

		public static string CachedText744()
		{
			return CachedStrings[744] ?? DecodeString(744, 8334, 3);
		}

		/// <summary>
		/// 8337 + 28 = 8365, followed by two steps of 3 in CachedText746 and CachedText747 to reach
		/// 8371.
		/// </summary>
		public static string CachedText745()
		{
			return CachedStrings[745] ?? DecodeString(745, 8337, 28);
		}

		public static string CachedText746()
		{
			return CachedStrings[746] ?? DecodeString(746, 8365, 3);
		}

		public static string CachedText747()
		{
			return CachedStrings[747] ?? DecodeString(747, 8368, 3);
		}

		public static string CachedText748()
		{
			return CachedStrings[748] ?? DecodeString(748, 8371, 24);
		}

		public static string CachedText749()
		{
			return CachedStrings[749] ?? DecodeString(749, 8395, 3);
		}

		public static string CachedText750()
		{
			return CachedStrings[750] ?? DecodeString(750, 8398, 3);
		}

		/// <summary>
		/// 8401 + 39 = 8440, the widest step near the end of the run.
		/// </summary>
		public static string CachedText751()
		{
			return CachedStrings[751] ?? DecodeString(751, 8401, 39);
		}

		public static string CachedText752()
		{
			return CachedStrings[752] ?? DecodeString(752, 8440, 3);
		}

		public static string CachedText753()
		{
			return CachedStrings[753] ?? DecodeString(753, 8443, 18);
		}

		public static string CachedText754()
		{
			return CachedStrings[754] ?? DecodeString(754, 8461, 3);
		}

		/// <summary>
		/// 8464 + 3 = 8467, the second argument of the last accessor.
		/// </summary>
		public static string CachedText755()
		{
			return CachedStrings[755] ?? DecodeString(755, 8464, 3);
		}

		/// <summary>
		/// CachedText756 closes the chain: 8467 + 25 = 8492, the highest value any pair in the run
		/// reaches.
		/// </summary>
		public static string CachedText756()
		{
			// Like every accessor, this returns the cached slot when non-null and otherwise the
			// DecodeString result for 756, 8467 and 25.
			return CachedStrings[756] ?? DecodeString(756, 8467, 25);
		}
	}
}
