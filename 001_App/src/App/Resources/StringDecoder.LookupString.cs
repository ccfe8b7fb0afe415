/*
 * Returns the text stored at each table slot from 757 through 1123, with one static method per
 * slot. Every method reads the shared CachedStrings table at its own index. Only when that slot
 * holds null does it call DecodeString, passing the same index and two constants. Across the file
 * the constant pairs chain end to end: each call's second argument is the previous call's second
 * plus third. The 367 entries therefore cover one unbroken run from 8492 to 13816. The methods
 * never call one another, so any slot may be asked for first and in any order.
 */
namespace App.Resources
{
    internal partial class StringDecoder
    {
        /// <summary>
        /// Slot 757 opens the run in this declaration. The ?? operator evaluates DecodeString only
        /// when CachedStrings[757] is null. Once that slot holds a string, it is returned directly
        /// and DecodeString is not called. The pair (8492, 3) covers 8492 up to 8495, which is
        /// exactly where slot 758 begins.
        /// </summary>
        public static string LookupString757()
        {
            // Whatever DecodeString yields is returned with no further check. If that result were
            // null, the caller would receive null, and nothing in this method writes it back into
            // CachedStrings[757].
            return CachedStrings[757] ?? DecodeString(757, 8492, 3);
        }

        /// <summary>
        /// Slot 758 starts at 8495, the end of slot 757's span. Its third argument, 31, carries the
        /// chain to 8495 + 31 = 8526, which is the second argument of slot 759. Every method below
        /// keeps this link, so no two spans overlap and none leaves a gap.
        /// </summary>
        public static string LookupString758()
        {
            return CachedStrings[758] ?? DecodeString(758, 8495, 31);
        }

        /// <summary>
        /// Three numbers tie this method to its entry and must agree: the number in the method
        /// name, the CachedStrings index and the first DecodeString argument, all 759 here.
        /// Changing one without the others would read one slot's cache but decode another slot's
        /// span.
        /// </summary>
        public static string LookupString759()
        {
            return CachedStrings[759] ?? DecodeString(759, 8526, 34);
        }

        /// <summary>
        /// A short entry such as (8560, 3) takes the same path as a long one. Its width only
        /// decides where the next slot begins: 8560 + 3 = 8563, the start of slot 761.
        /// </summary>
        public static string LookupString760()
        {
            return CachedStrings[760] ?? DecodeString(760, 8560, 3);
        }

        public static string LookupString761()
        {
            return CachedStrings[761] ?? DecodeString(761, 8563, 36);
        }

        public static string LookupString762()
        {
            return CachedStrings[762] ?? DecodeString(762, 8599, 4);
        }

        /// <summary>
        /// Slot 763 spans 39 units: 8603 + 39 = 8642, which slot 764 then takes up with a width of
        /// 3.
        /// </summary>
        public static string LookupString763()
        {
            return CachedStrings[763] ?? DecodeString(763, 8603, 39);
        }

        public static string LookupString764()
        {
            return CachedStrings[764] ?? DecodeString(764, 8642, 3);
        }

        public static string LookupString765()
        {
            return CachedStrings[765] ?? DecodeString(765, 8645, 11);
        }

        public static string LookupString766()
        {
            return CachedStrings[766] ?? DecodeString(766, 8656, 33);
        }

        /// <summary>
        /// One of the wider entries in the early part of the run: 8689 + 57 = 8746, the start of
        /// slot 768.
        /// </summary>
        public static string LookupString767()
        {
            return CachedStrings[767] ?? DecodeString(767, 8689, 57);
        }

        public static string LookupString768()
        {
            return CachedStrings[768] ?? DecodeString(768, 8746, 3);
        }

        public static string LookupString769()
        {
            return CachedStrings[769] ?? DecodeString(769, 8749, 6);
        }

        public static string LookupString770()
        {
            return CachedStrings[770] ?? DecodeString(770, 8755, 18);
        }

        public static string LookupString771()
        {
            return CachedStrings[771] ?? DecodeString(771, 8773, 31);
        }

        /// <summary>
        /// Nothing in this method locks CachedStrings or writes to it; it only reads slot 772. Two
        /// threads that find the slot null at the same moment each go on to call DecodeString(772,
        /// 8804, 9), and each returns its own result.
        /// </summary>
        public static string LookupString772()
        {
            return CachedStrings[772] ?? DecodeString(772, 8804, 9);
        }

        public static string LookupString773()
        {
            return CachedStrings[773] ?? DecodeString(773, 8813, 4);
        }

        public static string LookupString774()
        {
            return CachedStrings[774] ?? DecodeString(774, 8817, 21);
        }

        public static string LookupString775()
        {
            return CachedStrings[775] ?? DecodeString(775, 8838, 20);
        }

        public static string LookupString776()
        {
            return CachedStrings[776] ?? DecodeString(776, 8858, 15);
        }

        public static string LookupString777()
        {
            return CachedStrings[777] ?? DecodeString(777, 8873, 31);
        }

        /// <summary>
        /// A third argument of 1 is the smallest width in this file. Slot 778 takes only 8904, and
        /// slot 779 begins at 8905. The same width appears again at slots 807, 809, 812, 834, 845
        /// and 999.
        /// </summary>
        public static string LookupString778()
        {
            return CachedStrings[778] ?? DecodeString(778, 8904, 1);
        }

        public static string LookupString779()
        {
            return CachedStrings[779] ?? DecodeString(779, 8905, 11);
        }

        public static string LookupString780()
        {
            return CachedStrings[780] ?? DecodeString(780, 8916, 11);
        }

        /// <summary>
        /// A width of 103 is among the largest here: 8927 + 103 = 9030, the start of slot 782. Only
        /// the constants change with width. The lookup through CachedStrings and the fallback to
        /// DecodeString stay the same.
        /// </summary>
        public static string LookupString781()
        {
            return CachedStrings[781] ?? DecodeString(781, 8927, 103);
        }

        public static string LookupString782()
        {
            return CachedStrings[782] ?? DecodeString(782, 9030, 5);
        }

        public static string LookupString783()
        {
            return CachedStrings[783] ?? DecodeString(783, 9035, 10);
        }

        public static string LookupString784()
        {
            return CachedStrings[784] ?? DecodeString(784, 9045, 8);
        }

        /// <summary>
        /// Slots 785 to 788 come in pairs of equal width, 16, 16, 17 and 17. They step 9053 → 9069
        /// → 9085 → 9102 → 9119, and slot 789 starts at 9119.
        /// </summary>
        public static string LookupString785()
        {
            return CachedStrings[785] ?? DecodeString(785, 9053, 16);
        }

        public static string LookupString786()
        {
            return CachedStrings[786] ?? DecodeString(786, 9069, 16);
        }

        public static string LookupString787()
        {
            return CachedStrings[787] ?? DecodeString(787, 9085, 17);
        }

        public static string LookupString788()
        {
            return CachedStrings[788] ?? DecodeString(788, 9102, 17);
        }

        public static string LookupString789()
        {
            return CachedStrings[789] ?? DecodeString(789, 9119, 4);
        }

        public static string LookupString790()
        {
            return CachedStrings[790] ?? DecodeString(790, 9123, 28);
        }

        public static string LookupString791()
        {
            return CachedStrings[791] ?? DecodeString(791, 9151, 9);
        }

        /// <summary>
        /// Slot 792 is 56 wide, so 9160 + 56 = 9216, exactly the second argument of slot 793.
        /// </summary>
        public static string LookupString792()
        {
            return CachedStrings[792] ?? DecodeString(792, 9160, 56);
        }

        public static string LookupString793()
        {
            return CachedStrings[793] ?? DecodeString(793, 9216, 31);
        }

        public static string LookupString794()
        {
            return CachedStrings[794] ?? DecodeString(794, 9247, 31);
        }

        public static string LookupString795()
        {
            return CachedStrings[795] ?? DecodeString(795, 9278, 9);
        }

        public static string LookupString796()
        {
            return CachedStrings[796] ?? DecodeString(796, 9287, 16);
        }

        public static string LookupString797()
        {
            return CachedStrings[797] ?? DecodeString(797, 9303, 6);
        }

        public static string LookupString798()
        {
            return CachedStrings[798] ?? DecodeString(798, 9309, 32);
        }

        /// <summary>
        /// Width 83 takes the chain from 9341 to 9424, where slot 800 starts with a width of 12.
        /// </summary>
        public static string LookupString799()
        {
            return CachedStrings[799] ?? DecodeString(799, 9341, 83);
        }

        public static string LookupString800()
        {
            return CachedStrings[800] ?? DecodeString(800, 9424, 12);
        }

        public static string LookupString801()
        {
            return CachedStrings[801] ?? DecodeString(801, 9436, 4);
        }

        public static string LookupString802()
        {
            return CachedStrings[802] ?? DecodeString(802, 9440, 3);
        }

        public static string LookupString803()
        {
            return CachedStrings[803] ?? DecodeString(803, 9443, 5);
        }

        public static string LookupString804()
        {
            return CachedStrings[804] ?? DecodeString(804, 9448, 8);
        }

        public static string LookupString805()
        {
            return CachedStrings[805] ?? DecodeString(805, 9456, 10);
        }

        public static string LookupString806()
        {
            return CachedStrings[806] ?? DecodeString(806, 9466, 5);
        }

        /// <summary>
        /// Slots 807 to 809 alternate narrow and wider: 9471 + 1 = 9472, then 9472 + 7 = 9479, then
        /// 9479 + 1 = 9480. The wide slot 810 begins at that last value.
        /// </summary>
        public static string LookupString807()
        {
            return CachedStrings[807] ?? DecodeString(807, 9471, 1);
        }

        public static string LookupString808()
        {
            return CachedStrings[808] ?? DecodeString(808, 9472, 7);
        }

        public static string LookupString809()
        {
            return CachedStrings[809] ?? DecodeString(809, 9479, 1);
        }

        /// <summary>
        /// Two wide entries sit back to back. Slot 810 runs 9480 + 59 = 9539, and slot 811 runs
        /// 9539 + 65 = 9604.
        /// </summary>
        public static string LookupString810()
        {
            return CachedStrings[810] ?? DecodeString(810, 9480, 59);
        }

        public static string LookupString811()
        {
            return CachedStrings[811] ?? DecodeString(811, 9539, 65);
        }

        /// <summary>
        /// Right after those two wide entries come very narrow ones. Slot 812 has width 1 at 9604,
        /// slot 813 width 2 at 9605, slot 814 width 3 at 9607 and slot 815 width 4 at 9610.
        /// </summary>
        public static string LookupString812()
        {
            return CachedStrings[812] ?? DecodeString(812, 9604, 1);
        }

        public static string LookupString813()
        {
            return CachedStrings[813] ?? DecodeString(813, 9605, 2);
        }

        public static string LookupString814()
        {
            return CachedStrings[814] ?? DecodeString(814, 9607, 3);
        }

        public static string LookupString815()
        {
            return CachedStrings[815] ?? DecodeString(815, 9610, 4);
        }

        public static string LookupString816()
        {
            return CachedStrings[816] ?? DecodeString(816, 9614, 15);
        }

        public static string LookupString817()
        {
            return CachedStrings[817] ?? DecodeString(817, 9629, 9);
        }

        public static string LookupString818()
        {
            return CachedStrings[818] ?? DecodeString(818, 9638, 7);
        }

        public static string LookupString819()
        {
            return CachedStrings[819] ?? DecodeString(819, 9645, 4);
        }

        public static string LookupString820()
        {
            return CachedStrings[820] ?? DecodeString(820, 9649, 3);
        }

        public static string LookupString821()
        {
            return CachedStrings[821] ?? DecodeString(821, 9652, 56);
        }

        public static string LookupString822()
        {
            return CachedStrings[822] ?? DecodeString(822, 9708, 22);
        }

        public static string LookupString823()
        {
            return CachedStrings[823] ?? DecodeString(823, 9730, 33);
        }

        public static string LookupString824()
        {
            return CachedStrings[824] ?? DecodeString(824, 9763, 11);
        }

        public static string LookupString825()
        {
            return CachedStrings[825] ?? DecodeString(825, 9774, 27);
        }

        /// <summary>
        /// Slots 826 to 828 are three wide entries in a row. They run 9801 + 45 = 9846, then + 52 =
        /// 9898, then + 40 = 9938, where slot 829 starts.
        /// </summary>
        public static string LookupString826()
        {
            return CachedStrings[826] ?? DecodeString(826, 9801, 45);
        }

        public static string LookupString827()
        {
            return CachedStrings[827] ?? DecodeString(827, 9846, 52);
        }

        public static string LookupString828()
        {
            return CachedStrings[828] ?? DecodeString(828, 9898, 40);
        }

        public static string LookupString829()
        {
            return CachedStrings[829] ?? DecodeString(829, 9938, 13);
        }

        public static string LookupString830()
        {
            return CachedStrings[830] ?? DecodeString(830, 9951, 21);
        }

        /// <summary>
        /// One of the widest spans: 9972 + 100 = 10072. Slot 832 takes over at 10072 with a width
        /// of 29.
        /// </summary>
        public static string LookupString831()
        {
            return CachedStrings[831] ?? DecodeString(831, 9972, 100);
        }

        public static string LookupString832()
        {
            return CachedStrings[832] ?? DecodeString(832, 10072, 29);
        }

        public static string LookupString833()
        {
            return CachedStrings[833] ?? DecodeString(833, 10101, 14);
        }

        public static string LookupString834()
        {
            return CachedStrings[834] ?? DecodeString(834, 10115, 1);
        }

        public static string LookupString835()
        {
            return CachedStrings[835] ?? DecodeString(835, 10116, 33);
        }

        public static string LookupString836()
        {
            return CachedStrings[836] ?? DecodeString(836, 10149, 23);
        }

        /// <summary>
        /// Slot 837 spans 55 units, moving the chain from 10172 to 10227.
        /// </summary>
        public static string LookupString837()
        {
            return CachedStrings[837] ?? DecodeString(837, 10172, 55);
        }

        public static string LookupString838()
        {
            return CachedStrings[838] ?? DecodeString(838, 10227, 10);
        }

        public static string LookupString839()
        {
            return CachedStrings[839] ?? DecodeString(839, 10237, 5);
        }

        public static string LookupString840()
        {
            return CachedStrings[840] ?? DecodeString(840, 10242, 12);
        }

        public static string LookupString841()
        {
            return CachedStrings[841] ?? DecodeString(841, 10254, 11);
        }

        public static string LookupString842()
        {
            return CachedStrings[842] ?? DecodeString(842, 10265, 12);
        }

        public static string LookupString843()
        {
            return CachedStrings[843] ?? DecodeString(843, 10277, 13);
        }

        /// <summary>
        /// Slots 844 and 845 are narrow neighbours: 10290 + 2 = 10292, then 10292 + 1 = 10293,
        /// which is where slot 846 begins.
        /// </summary>
        public static string LookupString844()
        {
            return CachedStrings[844] ?? DecodeString(844, 10290, 2);
        }

        public static string LookupString845()
        {
            return CachedStrings[845] ?? DecodeString(845, 10292, 1);
        }

        public static string LookupString846()
        {
            return CachedStrings[846] ?? DecodeString(846, 10293, 22);
        }

        public static string LookupString847()
        {
            return CachedStrings[847] ?? DecodeString(847, 10315, 8);
        }

        public static string LookupString848()
        {
            return CachedStrings[848] ?? DecodeString(848, 10323, 19);
        }

        public static string LookupString849()
        {
            return CachedStrings[849] ?? DecodeString(849, 10342, 7);
        }

        /// <summary>
        /// Widening any entry's third argument means shifting the second argument of every later
        /// method by the same amount. Without that shift, the enlarged span would run into the next
        /// slot's span. Slot 850 (10349, 2), for example, must end at 10351, slot 851's start.
        /// </summary>
        public static string LookupString850()
        {
            return CachedStrings[850] ?? DecodeString(850, 10349, 2);
        }

        public static string LookupString851()
        {
            return CachedStrings[851] ?? DecodeString(851, 10351, 3);
        }

        public static string LookupString852()
        {
            return CachedStrings[852] ?? DecodeString(852, 10354, 5);
        }

        public static string LookupString853()
        {
            return CachedStrings[853] ?? DecodeString(853, 10359, 4);
        }

        public static string LookupString854()
        {
            return CachedStrings[854] ?? DecodeString(854, 10363, 23);
        }

        public static string LookupString855()
        {
            return CachedStrings[855] ?? DecodeString(855, 10386, 22);
        }

        /// <summary>
        /// Calling slot 856 before or after any other slot gives the same result. The methods share
        /// only CachedStrings and DecodeString and never call one another.
        /// </summary>
        public static string LookupString856()
        {
            return CachedStrings[856] ?? DecodeString(856, 10408, 15);
        }

        public static string LookupString857()
        {
            return CachedStrings[857] ?? DecodeString(857, 10423, 2);
        }

        public static string LookupString858()
        {
            return CachedStrings[858] ?? DecodeString(858, 10425, 7);
        }

        public static string LookupString859()
        {
            return CachedStrings[859] ?? DecodeString(859, 10432, 4);
        }

        public static string LookupString860()
        {
            return CachedStrings[860] ?? DecodeString(860, 10436, 4);
        }

        /// <summary>
        /// Slots 859 to 861 all have width 4, stepping 10432 → 10436 → 10440 → 10444. Slot 862 then
        /// takes 5.
        /// </summary>
        public static string LookupString861()
        {
            return CachedStrings[861] ?? DecodeString(861, 10440, 4);
        }

        public static string LookupString862()
        {
            return CachedStrings[862] ?? DecodeString(862, 10444, 5);
        }

        public static string LookupString863()
        {
            return CachedStrings[863] ?? DecodeString(863, 10449, 4);
        }

        public static string LookupString864()
        {
            return CachedStrings[864] ?? DecodeString(864, 10453, 7);
        }

        public static string LookupString865()
        {
            return CachedStrings[865] ?? DecodeString(865, 10460, 3);
        }

        public static string LookupString866()
        {
            return CachedStrings[866] ?? DecodeString(866, 10463, 20);
        }

        public static string LookupString867()
        {
            return CachedStrings[867] ?? DecodeString(867, 10483, 2);
        }

        public static string LookupString868()
        {
            return CachedStrings[868] ?? DecodeString(868, 10485, 10);
        }

        public static string LookupString869()
        {
            return CachedStrings[869] ?? DecodeString(869, 10495, 14);
        }

        /// <summary>
        /// Slots 870 and 871 share width 13: 10509 + 13 = 10522 and 10522 + 13 = 10535.
        /// </summary>
        public static string LookupString870()
        {
            return CachedStrings[870] ?? DecodeString(870, 10509, 13);
        }

        public static string LookupString871()
        {
            return CachedStrings[871] ?? DecodeString(871, 10522, 13);
        }

        public static string LookupString872()
        {
            return CachedStrings[872] ?? DecodeString(872, 10535, 4);
        }

        public static string LookupString873()
        {
            return CachedStrings[873] ?? DecodeString(873, 10539, 7);
        }

        public static string LookupString874()
        {
            return CachedStrings[874] ?? DecodeString(874, 10546, 7);
        }

        public static string LookupString875()
        {
            return CachedStrings[875] ?? DecodeString(875, 10553, 13);
        }

        public static string LookupString876()
        {
            return CachedStrings[876] ?? DecodeString(876, 10566, 10);
        }

        public static string LookupString877()
        {
            return CachedStrings[877] ?? DecodeString(877, 10576, 7);
        }

        /// <summary>
        /// Slots 878 and 879 both have width 8, giving 10583 → 10591 → 10599.
        /// </summary>
        public static string LookupString878()
        {
            return CachedStrings[878] ?? DecodeString(878, 10583, 8);
        }

        public static string LookupString879()
        {
            return CachedStrings[879] ?? DecodeString(879, 10591, 8);
        }

        public static string LookupString880()
        {
            return CachedStrings[880] ?? DecodeString(880, 10599, 9);
        }

        public static string LookupString881()
        {
            return CachedStrings[881] ?? DecodeString(881, 10608, 6);
        }

        public static string LookupString882()
        {
            return CachedStrings[882] ?? DecodeString(882, 10614, 7);
        }

        public static string LookupString883()
        {
            return CachedStrings[883] ?? DecodeString(883, 10621, 6);
        }

        public static string LookupString884()
        {
            return CachedStrings[884] ?? DecodeString(884, 10627, 8);
        }

        /// <summary>
        /// Slots 885 and 886 both have width 11, running 10635 → 10646 → 10657.
        /// </summary>
        public static string LookupString885()
        {
            return CachedStrings[885] ?? DecodeString(885, 10635, 11);
        }

        public static string LookupString886()
        {
            return CachedStrings[886] ?? DecodeString(886, 10646, 11);
        }

        public static string LookupString887()
        {
            return CachedStrings[887] ?? DecodeString(887, 10657, 9);
        }

        public static string LookupString888()
        {
            return CachedStrings[888] ?? DecodeString(888, 10666, 10);
        }

        public static string LookupString889()
        {
            return CachedStrings[889] ?? DecodeString(889, 10676, 5);
        }

        public static string LookupString890()
        {
            return CachedStrings[890] ?? DecodeString(890, 10681, 4);
        }

        public static string LookupString891()
        {
            return CachedStrings[891] ?? DecodeString(891, 10685, 7);
        }

        public static string LookupString892()
        {
            return CachedStrings[892] ?? DecodeString(892, 10692, 5);
        }

        public static string LookupString893()
        {
            return CachedStrings[893] ?? DecodeString(893, 10697, 15);
        }

        public static string LookupString894()
        {
            return CachedStrings[894] ?? DecodeString(894, 10712, 18);
        }

        public static string LookupString895()
        {
            return CachedStrings[895] ?? DecodeString(895, 10730, 12);
        }

        public static string LookupString896()
        {
            return CachedStrings[896] ?? DecodeString(896, 10742, 11);
        }

        public static string LookupString897()
        {
            return CachedStrings[897] ?? DecodeString(897, 10753, 3);
        }

        public static string LookupString898()
        {
            return CachedStrings[898] ?? DecodeString(898, 10756, 8);
        }

        public static string LookupString899()
        {
            return CachedStrings[899] ?? DecodeString(899, 10764, 7);
        }

        public static string LookupString900()
        {
            return CachedStrings[900] ?? DecodeString(900, 10771, 11);
        }

        public static string LookupString901()
        {
            return CachedStrings[901] ?? DecodeString(901, 10782, 8);
        }

        public static string LookupString902()
        {
            return CachedStrings[902] ?? DecodeString(902, 10790, 11);
        }

        public static string LookupString903()
        {
            return CachedStrings[903] ?? DecodeString(903, 10801, 19);
        }

        public static string LookupString904()
        {
            return CachedStrings[904] ?? DecodeString(904, 10820, 8);
        }

        public static string LookupString905()
        {
            return CachedStrings[905] ?? DecodeString(905, 10828, 9);
        }

        public static string LookupString906()
        {
            return CachedStrings[906] ?? DecodeString(906, 10837, 12);
        }

        public static string LookupString907()
        {
            return CachedStrings[907] ?? DecodeString(907, 10849, 13);
        }

        /// <summary>
        /// Slots 908 and 909 are both 7 wide: 10862 + 7 = 10869, then 10869 + 7 = 10876.
        /// </summary>
        public static string LookupString908()
        {
            return CachedStrings[908] ?? DecodeString(908, 10862, 7);
        }

        public static string LookupString909()
        {
            return CachedStrings[909] ?? DecodeString(909, 10869, 7);
        }

        public static string LookupString910()
        {
            return CachedStrings[910] ?? DecodeString(910, 10876, 3);
        }

        public static string LookupString911()
        {
            return CachedStrings[911] ?? DecodeString(911, 10879, 5);
        }

        public static string LookupString912()
        {
            return CachedStrings[912] ?? DecodeString(912, 10884, 9);
        }

        public static string LookupString913()
        {
            return CachedStrings[913] ?? DecodeString(913, 10893, 11);
        }

        public static string LookupString914()
        {
            return CachedStrings[914] ?? DecodeString(914, 10904, 15);
        }

        public static string LookupString915()
        {
            return CachedStrings[915] ?? DecodeString(915, 10919, 14);
        }

        public static string LookupString916()
        {
            return CachedStrings[916] ?? DecodeString(916, 10933, 18);
        }

        public static string LookupString917()
        {
            return CachedStrings[917] ?? DecodeString(917, 10951, 8);
        }

        public static string LookupString918()
        {
            return CachedStrings[918] ?? DecodeString(918, 10959, 6);
        }

        public static string LookupString919()
        {
            return CachedStrings[919] ?? DecodeString(919, 10965, 8);
        }

        public static string LookupString920()
        {
            return CachedStrings[920] ?? DecodeString(920, 10973, 6);
        }

        public static string LookupString921()
        {
            return CachedStrings[921] ?? DecodeString(921, 10979, 3);
        }

        public static string LookupString922()
        {
            return CachedStrings[922] ?? DecodeString(922, 10982, 17);
        }

        public static string LookupString923()
        {
            return CachedStrings[923] ?? DecodeString(923, 10999, 4);
        }

        /// <summary>
        /// Slot 924 spans 25: 11003 + 25 = 11028. Slots 925 and 926 follow with width 4 each,
        /// reaching 11036.
        /// </summary>
        public static string LookupString924()
        {
            return CachedStrings[924] ?? DecodeString(924, 11003, 25);
        }

        public static string LookupString925()
        {
            return CachedStrings[925] ?? DecodeString(925, 11028, 4);
        }

        public static string LookupString926()
        {
            return CachedStrings[926] ?? DecodeString(926, 11032, 4);
        }

        public static string LookupString927()
        {
            return CachedStrings[927] ?? DecodeString(927, 11036, 7);
        }

        public static string LookupString928()
        {
            return CachedStrings[928] ?? DecodeString(928, 11043, 15);
        }

        /// <summary>
        /// Slots 929 and 930 repeat width 4: 11058 → 11062 → 11066, where the wider slot 931 (26)
        /// begins.
        /// </summary>
        public static string LookupString929()
        {
            return CachedStrings[929] ?? DecodeString(929, 11058, 4);
        }

        public static string LookupString930()
        {
            return CachedStrings[930] ?? DecodeString(930, 11062, 4);
        }

        public static string LookupString931()
        {
            return CachedStrings[931] ?? DecodeString(931, 11066, 26);
        }

        public static string LookupString932()
        {
            return CachedStrings[932] ?? DecodeString(932, 11092, 7);
        }

        public static string LookupString933()
        {
            return CachedStrings[933] ?? DecodeString(933, 11099, 5);
        }

        public static string LookupString934()
        {
            return CachedStrings[934] ?? DecodeString(934, 11104, 3);
        }

        public static string LookupString935()
        {
            return CachedStrings[935] ?? DecodeString(935, 11107, 13);
        }

        public static string LookupString936()
        {
            return CachedStrings[936] ?? DecodeString(936, 11120, 5);
        }

        public static string LookupString937()
        {
            return CachedStrings[937] ?? DecodeString(937, 11125, 7);
        }

        public static string LookupString938()
        {
            return CachedStrings[938] ?? DecodeString(938, 11132, 9);
        }

        public static string LookupString939()
        {
            return CachedStrings[939] ?? DecodeString(939, 11141, 9);
        }

        public static string LookupString940()
        {
            return CachedStrings[940] ?? DecodeString(940, 11150, 5);
        }

        public static string LookupString941()
        {
            return CachedStrings[941] ?? DecodeString(941, 11155, 4);
        }

        /// <summary>
        /// Width 96 is one of the largest in the file. It carries the chain from 11159 to 11255,
        /// the start of slot 943.
        /// </summary>
        public static string LookupString942()
        {
            return CachedStrings[942] ?? DecodeString(942, 11159, 96);
        }

        public static string LookupString943()
        {
            return CachedStrings[943] ?? DecodeString(943, 11255, 4);
        }

        public static string LookupString944()
        {
            return CachedStrings[944] ?? DecodeString(944, 11259, 23);
        }

        public static string LookupString945()
        {
            return CachedStrings[945] ?? DecodeString(945, 11282, 7);
        }

        public static string LookupString946()
        {
            return CachedStrings[946] ?? DecodeString(946, 11289, 4);
        }

        public static string LookupString947()
        {
            return CachedStrings[947] ?? DecodeString(947, 11293, 4);
        }

        public static string LookupString948()
        {
            return CachedStrings[948] ?? DecodeString(948, 11297, 3);
        }

        public static string LookupString949()
        {
            return CachedStrings[949] ?? DecodeString(949, 11300, 15);
        }

        public static string LookupString950()
        {
            return CachedStrings[950] ?? DecodeString(950, 11315, 5);
        }

        /// <summary>
        /// Slots 951 and 952 share width 10: 11320 → 11330 → 11340.
        /// </summary>
        public static string LookupString951()
        {
            return CachedStrings[951] ?? DecodeString(951, 11320, 10);
        }

        public static string LookupString952()
        {
            return CachedStrings[952] ?? DecodeString(952, 11330, 10);
        }

        public static string LookupString953()
        {
            return CachedStrings[953] ?? DecodeString(953, 11340, 6);
        }

        public static string LookupString954()
        {
            return CachedStrings[954] ?? DecodeString(954, 11346, 7);
        }

        public static string LookupString955()
        {
            return CachedStrings[955] ?? DecodeString(955, 11353, 10);
        }

        public static string LookupString956()
        {
            return CachedStrings[956] ?? DecodeString(956, 11363, 10);
        }

        public static string LookupString957()
        {
            return CachedStrings[957] ?? DecodeString(957, 11373, 12);
        }

        public static string LookupString958()
        {
            return CachedStrings[958] ?? DecodeString(958, 11385, 12);
        }

        /// <summary>
        /// From here through slot 974 the widths come in equal pairs: 9, 9, 11, 11, 10, 10, 12, 12,
        /// 9, 9, 11, 11, 9, 9, 11, 11. Together they add up to 164, so 11397 + 164 = 11561, which
        /// is exactly the second argument of slot 975.
        /// </summary>
        public static string LookupString959()
        {
            return CachedStrings[959] ?? DecodeString(959, 11397, 9);
        }

        public static string LookupString960()
        {
            return CachedStrings[960] ?? DecodeString(960, 11406, 9);
        }

        public static string LookupString961()
        {
            return CachedStrings[961] ?? DecodeString(961, 11415, 11);
        }

        public static string LookupString962()
        {
            return CachedStrings[962] ?? DecodeString(962, 11426, 11);
        }

        public static string LookupString963()
        {
            return CachedStrings[963] ?? DecodeString(963, 11437, 10);
        }

        public static string LookupString964()
        {
            return CachedStrings[964] ?? DecodeString(964, 11447, 10);
        }

        /// <summary>
        /// Slot 965 is one of the two widest in that paired block at 12, running 11457 + 12 =
        /// 11469. Slot 966 then adds another 12 to reach 11481.
        /// </summary>
        public static string LookupString965()
        {
            return CachedStrings[965] ?? DecodeString(965, 11457, 12);
        }

        public static string LookupString966()
        {
            return CachedStrings[966] ?? DecodeString(966, 11469, 12);
        }

        public static string LookupString967()
        {
            return CachedStrings[967] ?? DecodeString(967, 11481, 9);
        }

        public static string LookupString968()
        {
            return CachedStrings[968] ?? DecodeString(968, 11490, 9);
        }

        public static string LookupString969()
        {
            return CachedStrings[969] ?? DecodeString(969, 11499, 11);
        }

        public static string LookupString970()
        {
            return CachedStrings[970] ?? DecodeString(970, 11510, 11);
        }

        public static string LookupString971()
        {
            return CachedStrings[971] ?? DecodeString(971, 11521, 9);
        }

        public static string LookupString972()
        {
            return CachedStrings[972] ?? DecodeString(972, 11530, 9);
        }

        public static string LookupString973()
        {
            return CachedStrings[973] ?? DecodeString(973, 11539, 11);
        }

        public static string LookupString974()
        {
            return CachedStrings[974] ?? DecodeString(974, 11550, 11);
        }

        public static string LookupString975()
        {
            return CachedStrings[975] ?? DecodeString(975, 11561, 2);
        }

        /// <summary>
        /// Slot 976 spans 33 after the width-2 slot 975: 11563 + 33 = 11596.
        /// </summary>
        public static string LookupString976()
        {
            return CachedStrings[976] ?? DecodeString(976, 11563, 33);
        }

        public static string LookupString977()
        {
            return CachedStrings[977] ?? DecodeString(977, 11596, 3);
        }

        public static string LookupString978()
        {
            return CachedStrings[978] ?? DecodeString(978, 11599, 4);
        }

        public static string LookupString979()
        {
            return CachedStrings[979] ?? DecodeString(979, 11603, 8);
        }

        public static string LookupString980()
        {
            return CachedStrings[980] ?? DecodeString(980, 11611, 4);
        }

        public static string LookupString981()
        {
            return CachedStrings[981] ?? DecodeString(981, 11615, 5);
        }

        public static string LookupString982()
        {
            return CachedStrings[982] ?? DecodeString(982, 11620, 25);
        }

        public static string LookupString983()
        {
            return CachedStrings[983] ?? DecodeString(983, 11645, 21);
        }

        /// <summary>
        /// Slot 984 is 80 wide: 11666 + 80 = 11746. Slot 985 adds 44 more, reaching 11790.
        /// </summary>
        public static string LookupString984()
        {
            return CachedStrings[984] ?? DecodeString(984, 11666, 80);
        }

        public static string LookupString985()
        {
            return CachedStrings[985] ?? DecodeString(985, 11746, 44);
        }

        public static string LookupString986()
        {
            return CachedStrings[986] ?? DecodeString(986, 11790, 6);
        }

        public static string LookupString987()
        {
            return CachedStrings[987] ?? DecodeString(987, 11796, 15);
        }

        public static string LookupString988()
        {
            return CachedStrings[988] ?? DecodeString(988, 11811, 13);
        }

        public static string LookupString989()
        {
            return CachedStrings[989] ?? DecodeString(989, 11824, 21);
        }

        public static string LookupString990()
        {
            return CachedStrings[990] ?? DecodeString(990, 11845, 9);
        }

        /// <summary>
        /// Slots 990 to 992 all have width 9, stepping 11845 → 11854 → 11863 → 11872.
        /// </summary>
        public static string LookupString991()
        {
            return CachedStrings[991] ?? DecodeString(991, 11854, 9);
        }

        public static string LookupString992()
        {
            return CachedStrings[992] ?? DecodeString(992, 11863, 9);
        }

        public static string LookupString993()
        {
            return CachedStrings[993] ?? DecodeString(993, 11872, 5);
        }

        public static string LookupString994()
        {
            return CachedStrings[994] ?? DecodeString(994, 11877, 19);
        }

        public static string LookupString995()
        {
            return CachedStrings[995] ?? DecodeString(995, 11896, 18);
        }

        public static string LookupString996()
        {
            return CachedStrings[996] ?? DecodeString(996, 11914, 8);
        }

        public static string LookupString997()
        {
            return CachedStrings[997] ?? DecodeString(997, 11922, 3);
        }

        public static string LookupString998()
        {
            return CachedStrings[998] ?? DecodeString(998, 11925, 13);
        }

        /// <summary>
        /// Width 1 again: slot 999 takes only 11938, and slot 1000 starts at 11939.
        /// </summary>
        public static string LookupString999()
        {
            return CachedStrings[999] ?? DecodeString(999, 11938, 1);
        }

        /// <summary>
        /// For these index expressions to work, CachedStrings must accept every index up to 1123,
        /// the highest slot read in this declaration. Slot 1000 is read the same way as the
        /// three-digit slots.
        /// </summary>
        public static string LookupString1000()
        {
            return CachedStrings[1000] ?? DecodeString(1000, 11939, 3);
        }

        /// <summary>
        /// Slots 1001 and 1002 are both 8 wide: 11942 → 11950 → 11958.
        /// </summary>
        public static string LookupString1001()
        {
            return CachedStrings[1001] ?? DecodeString(1001, 11942, 8);
        }

        public static string LookupString1002()
        {
            return CachedStrings[1002] ?? DecodeString(1002, 11950, 8);
        }

        public static string LookupString1003()
        {
            return CachedStrings[1003] ?? DecodeString(1003, 11958, 29);
        }

        public static string LookupString1004()
        {
            return CachedStrings[1004] ?? DecodeString(1004, 11987, 5);
        }

        public static string LookupString1005()
        {
            return CachedStrings[1005] ?? DecodeString(1005, 11992, 11);
        }

        public static string LookupString1006()
        {
            return CachedStrings[1006] ?? DecodeString(1006, 12003, 9);
        }

        public static string LookupString1007()
        {
            return CachedStrings[1007] ?? DecodeString(1007, 12012, 4);
        }

        public static string LookupString1008()
        {
            return CachedStrings[1008] ?? DecodeString(1008, 12016, 19);
        }

        public static string LookupString1009()
        {
            return CachedStrings[1009] ?? DecodeString(1009, 12035, 7);
        }

        public static string LookupString1010()
        {
            return CachedStrings[1010] ?? DecodeString(1010, 12042, 11);
        }

        public static string LookupString1011()
        {
            return CachedStrings[1011] ?? DecodeString(1011, 12053, 6);
        }

        public static string LookupString1012()
        {
            return CachedStrings[1012] ?? DecodeString(1012, 12059, 7);
        }

        public static string LookupString1013()
        {
            return CachedStrings[1013] ?? DecodeString(1013, 12066, 8);
        }

        public static string LookupString1014()
        {
            return CachedStrings[1014] ?? DecodeString(1014, 12074, 23);
        }

        public static string LookupString1015()
        {
            return CachedStrings[1015] ?? DecodeString(1015, 12097, 12);
        }

        public static string LookupString1016()
        {
            return CachedStrings[1016] ?? DecodeString(1016, 12109, 8);
        }

        public static string LookupString1017()
        {
            return CachedStrings[1017] ?? DecodeString(1017, 12117, 11);
        }

        public static string LookupString1018()
        {
            return CachedStrings[1018] ?? DecodeString(1018, 12128, 9);
        }

        public static string LookupString1019()
        {
            return CachedStrings[1019] ?? DecodeString(1019, 12137, 13);
        }

        public static string LookupString1020()
        {
            return CachedStrings[1020] ?? DecodeString(1020, 12150, 12);
        }

        public static string LookupString1021()
        {
            return CachedStrings[1021] ?? DecodeString(1021, 12162, 11);
        }

        public static string LookupString1022()
        {
            return CachedStrings[1022] ?? DecodeString(1022, 12173, 15);
        }

        /// <summary>
        /// Slots 1023 and 1024 share width 9, moving from 12188 through 12197 to 12206.
        /// </summary>
        public static string LookupString1023()
        {
            return CachedStrings[1023] ?? DecodeString(1023, 12188, 9);
        }

        public static string LookupString1024()
        {
            return CachedStrings[1024] ?? DecodeString(1024, 12197, 9);
        }

        public static string LookupString1025()
        {
            return CachedStrings[1025] ?? DecodeString(1025, 12206, 13);
        }

        public static string LookupString1026()
        {
            return CachedStrings[1026] ?? DecodeString(1026, 12219, 7);
        }

        public static string LookupString1027()
        {
            return CachedStrings[1027] ?? DecodeString(1027, 12226, 6);
        }

        public static string LookupString1028()
        {
            return CachedStrings[1028] ?? DecodeString(1028, 12232, 9);
        }

        /// <summary>
        /// Slot 1029 spans 32: 12241 + 32 = 12273, the start of slot 1030.
        /// </summary>
        public static string LookupString1029()
        {
            return CachedStrings[1029] ?? DecodeString(1029, 12241, 32);
        }

        public static string LookupString1030()
        {
            return CachedStrings[1030] ?? DecodeString(1030, 12273, 13);
        }

        public static string LookupString1031()
        {
            return CachedStrings[1031] ?? DecodeString(1031, 12286, 15);
        }

        public static string LookupString1032()
        {
            return CachedStrings[1032] ?? DecodeString(1032, 12301, 19);
        }

        public static string LookupString1033()
        {
            return CachedStrings[1033] ?? DecodeString(1033, 12320, 21);
        }

        public static string LookupString1034()
        {
            return CachedStrings[1034] ?? DecodeString(1034, 12341, 8);
        }

        /// <summary>
        /// Slots 1035 to 1042 have widths 12, 12, 20, 11, 10, 10, 12 and 12, which add up to 99. So
        /// 12349 + 99 = 12448, the second argument of slot 1043.
        /// </summary>
        public static string LookupString1035()
        {
            return CachedStrings[1035] ?? DecodeString(1035, 12349, 12);
        }

        public static string LookupString1036()
        {
            return CachedStrings[1036] ?? DecodeString(1036, 12361, 12);
        }

        public static string LookupString1037()
        {
            return CachedStrings[1037] ?? DecodeString(1037, 12373, 20);
        }

        public static string LookupString1038()
        {
            return CachedStrings[1038] ?? DecodeString(1038, 12393, 11);
        }

        public static string LookupString1039()
        {
            return CachedStrings[1039] ?? DecodeString(1039, 12404, 10);
        }

        public static string LookupString1040()
        {
            return CachedStrings[1040] ?? DecodeString(1040, 12414, 10);
        }

        public static string LookupString1041()
        {
            return CachedStrings[1041] ?? DecodeString(1041, 12424, 12);
        }

        public static string LookupString1042()
        {
            return CachedStrings[1042] ?? DecodeString(1042, 12436, 12);
        }

        /// <summary>
        /// Slot 1043 spans 33, moving the chain from 12448 to 12481.
        /// </summary>
        public static string LookupString1043()
        {
            return CachedStrings[1043] ?? DecodeString(1043, 12448, 33);
        }

        public static string LookupString1044()
        {
            return CachedStrings[1044] ?? DecodeString(1044, 12481, 20);
        }

        public static string LookupString1045()
        {
            return CachedStrings[1045] ?? DecodeString(1045, 12501, 13);
        }

        public static string LookupString1046()
        {
            return CachedStrings[1046] ?? DecodeString(1046, 12514, 4);
        }

        public static string LookupString1047()
        {
            return CachedStrings[1047] ?? DecodeString(1047, 12518, 9);
        }

        public static string LookupString1048()
        {
            return CachedStrings[1048] ?? DecodeString(1048, 12527, 5);
        }

        public static string LookupString1049()
        {
            return CachedStrings[1049] ?? DecodeString(1049, 12532, 5);
        }

        public static string LookupString1050()
        {
            return CachedStrings[1050] ?? DecodeString(1050, 12537, 2);
        }

        public static string LookupString1051()
        {
            return CachedStrings[1051] ?? DecodeString(1051, 12539, 3);
        }

        /// <summary>
        /// Width 53 takes slot 1052 from 12542 to 12595, where slot 1053 begins.
        /// </summary>
        public static string LookupString1052()
        {
            return CachedStrings[1052] ?? DecodeString(1052, 12542, 53);
        }

        public static string LookupString1053()
        {
            return CachedStrings[1053] ?? DecodeString(1053, 12595, 7);
        }

        public static string LookupString1054()
        {
            return CachedStrings[1054] ?? DecodeString(1054, 12602, 14);
        }

        public static string LookupString1055()
        {
            return CachedStrings[1055] ?? DecodeString(1055, 12616, 27);
        }

        public static string LookupString1056()
        {
            return CachedStrings[1056] ?? DecodeString(1056, 12643, 23);
        }

        public static string LookupString1057()
        {
            return CachedStrings[1057] ?? DecodeString(1057, 12666, 7);
        }

        public static string LookupString1058()
        {
            return CachedStrings[1058] ?? DecodeString(1058, 12673, 17);
        }

        public static string LookupString1059()
        {
            return CachedStrings[1059] ?? DecodeString(1059, 12690, 7);
        }

        public static string LookupString1060()
        {
            return CachedStrings[1060] ?? DecodeString(1060, 12697, 11);
        }

        public static string LookupString1061()
        {
            return CachedStrings[1061] ?? DecodeString(1061, 12708, 8);
        }

        public static string LookupString1062()
        {
            return CachedStrings[1062] ?? DecodeString(1062, 12716, 10);
        }

        public static string LookupString1063()
        {
            return CachedStrings[1063] ?? DecodeString(1063, 12726, 24);
        }

        /// <summary>
        /// Slots 1064 and 1065 run 12750 + 28 = 12778, then 12778 + 36 = 12814.
        /// </summary>
        public static string LookupString1064()
        {
            return CachedStrings[1064] ?? DecodeString(1064, 12750, 28);
        }

        public static string LookupString1065()
        {
            return CachedStrings[1065] ?? DecodeString(1065, 12778, 36);
        }

        public static string LookupString1066()
        {
            return CachedStrings[1066] ?? DecodeString(1066, 12814, 11);
        }

        public static string LookupString1067()
        {
            return CachedStrings[1067] ?? DecodeString(1067, 12825, 27);
        }

        /// <summary>
        /// Slots 1068 through 1076 are nine entries of width 8. Together they cover 12852 + 9 × 8 =
        /// 12924, the start of slot 1077.
        /// </summary>
        public static string LookupString1068()
        {
            return CachedStrings[1068] ?? DecodeString(1068, 12852, 8);
        }

        public static string LookupString1069()
        {
            return CachedStrings[1069] ?? DecodeString(1069, 12860, 8);
        }

        public static string LookupString1070()
        {
            return CachedStrings[1070] ?? DecodeString(1070, 12868, 8);
        }

        public static string LookupString1071()
        {
            return CachedStrings[1071] ?? DecodeString(1071, 12876, 8);
        }

        public static string LookupString1072()
        {
            return CachedStrings[1072] ?? DecodeString(1072, 12884, 8);
        }

        public static string LookupString1073()
        {
            return CachedStrings[1073] ?? DecodeString(1073, 12892, 8);
        }

        public static string LookupString1074()
        {
            return CachedStrings[1074] ?? DecodeString(1074, 12900, 8);
        }

        public static string LookupString1075()
        {
            return CachedStrings[1075] ?? DecodeString(1075, 12908, 8);
        }

        public static string LookupString1076()
        {
            return CachedStrings[1076] ?? DecodeString(1076, 12916, 8);
        }

        /// <summary>
        /// After the run of eights, slots 1077 to 1079 narrow to widths 7, 6 and 5: 12924 → 12931 →
        /// 12937 → 12942.
        /// </summary>
        public static string LookupString1077()
        {
            return CachedStrings[1077] ?? DecodeString(1077, 12924, 7);
        }

        public static string LookupString1078()
        {
            return CachedStrings[1078] ?? DecodeString(1078, 12931, 6);
        }

        public static string LookupString1079()
        {
            return CachedStrings[1079] ?? DecodeString(1079, 12937, 5);
        }

        /// <summary>
        /// Slots 1080 and 1081 are wide neighbours: 12942 + 42 = 12984, then 12984 + 50 = 13034.
        /// </summary>
        public static string LookupString1080()
        {
            return CachedStrings[1080] ?? DecodeString(1080, 12942, 42);
        }

        public static string LookupString1081()
        {
            return CachedStrings[1081] ?? DecodeString(1081, 12984, 50);
        }

        public static string LookupString1082()
        {
            return CachedStrings[1082] ?? DecodeString(1082, 13034, 29);
        }

        /// <summary>
        /// Slots 1083 to 1085 each have width 6, so together they cover 13063 + 18 = 13081.
        /// </summary>
        public static string LookupString1083()
        {
            return CachedStrings[1083] ?? DecodeString(1083, 13063, 6);
        }

        public static string LookupString1084()
        {
            return CachedStrings[1084] ?? DecodeString(1084, 13069, 6);
        }

        public static string LookupString1085()
        {
            return CachedStrings[1085] ?? DecodeString(1085, 13075, 6);
        }

        public static string LookupString1086()
        {
            return CachedStrings[1086] ?? DecodeString(1086, 13081, 15);
        }

        /// <summary>
        /// Slots 1087 and 1088 share width 3: 13096 → 13099 → 13102.
        /// </summary>
        public static string LookupString1087()
        {
            return CachedStrings[1087] ?? DecodeString(1087, 13096, 3);
        }

        public static string LookupString1088()
        {
            return CachedStrings[1088] ?? DecodeString(1088, 13099, 3);
        }

        public static string LookupString1089()
        {
            return CachedStrings[1089] ?? DecodeString(1089, 13102, 9);
        }

        public static string LookupString1090()
        {
            return CachedStrings[1090] ?? DecodeString(1090, 13111, 8);
        }

        public static string LookupString1091()
        {
            return CachedStrings[1091] ?? DecodeString(1091, 13119, 9);
        }

        public static string LookupString1092()
        {
            return CachedStrings[1092] ?? DecodeString(1092, 13128, 30);
        }

        public static string LookupString1093()
        {
            return CachedStrings[1093] ?? DecodeString(1093, 13158, 29);
        }

        /// <summary>
        /// Width 123 is the largest in this file: 13187 + 123 = 13310. Even so, the lookup follows
        /// the same CachedStrings check and DecodeString fallback as every other slot.
        /// </summary>
        public static string LookupString1094()
        {
            return CachedStrings[1094] ?? DecodeString(1094, 13187, 123);
        }

        public static string LookupString1095()
        {
            return CachedStrings[1095] ?? DecodeString(1095, 13310, 4);
        }

        public static string LookupString1096()
        {
            return CachedStrings[1096] ?? DecodeString(1096, 13314, 5);
        }

        public static string LookupString1097()
        {
            return CachedStrings[1097] ?? DecodeString(1097, 13319, 21);
        }

        public static string LookupString1098()
        {
            return CachedStrings[1098] ?? DecodeString(1098, 13340, 22);
        }

        public static string LookupString1099()
        {
            return CachedStrings[1099] ?? DecodeString(1099, 13362, 6);
        }

        /// <summary>
        /// Slot 1100 spans 51: 13368 + 51 = 13419, then slot 1101 adds 36.
        /// </summary>
        public static string LookupString1100()
        {
            return CachedStrings[1100] ?? DecodeString(1100, 13368, 51);
        }

        public static string LookupString1101()
        {
            return CachedStrings[1101] ?? DecodeString(1101, 13419, 36);
        }

        /// <summary>
        /// Slots 1102 and 1103 run 13455 + 59 = 13514 and 13514 + 63 = 13577.
        /// </summary>
        public static string LookupString1102()
        {
            return CachedStrings[1102] ?? DecodeString(1102, 13455, 59);
        }

        public static string LookupString1103()
        {
            return CachedStrings[1103] ?? DecodeString(1103, 13514, 63);
        }

        public static string LookupString1104()
        {
            return CachedStrings[1104] ?? DecodeString(1104, 13577, 15);
        }

        public static string LookupString1105()
        {
            return CachedStrings[1105] ?? DecodeString(1105, 13592, 14);
        }

        public static string LookupString1106()
        {
            return CachedStrings[1106] ?? DecodeString(1106, 13606, 15);
        }

        /// <summary>
        /// Slots 1107 to 1109 each have width 11, covering 13621 + 33 = 13654.
        /// </summary>
        public static string LookupString1107()
        {
            return CachedStrings[1107] ?? DecodeString(1107, 13621, 11);
        }

        public static string LookupString1108()
        {
            return CachedStrings[1108] ?? DecodeString(1108, 13632, 11);
        }

        public static string LookupString1109()
        {
            return CachedStrings[1109] ?? DecodeString(1109, 13643, 11);
        }

        public static string LookupString1110()
        {
            return CachedStrings[1110] ?? DecodeString(1110, 13654, 17);
        }

        public static string LookupString1111()
        {
            return CachedStrings[1111] ?? DecodeString(1111, 13671, 7);
        }

        public static string LookupString1112()
        {
            return CachedStrings[1112] ?? DecodeString(1112, 13678, 13);
        }

        public static string LookupString1113()
        {
            return CachedStrings[1113] ?? DecodeString(1113, 13691, 11);
        }

        public static string LookupString1114()
        {
            return CachedStrings[1114] ?? DecodeString(1114, 13702, 15);
        }

        public static string LookupString1115()
        {
            return CachedStrings[1115] ?? DecodeString(1115, 13717, 14);
        }

        public static string LookupString1116()
        {
            return CachedStrings[1116] ?? DecodeString(1116, 13731, 11);
        }

        /// <summary>
        /// Slots 1116 and 1117 are both 11 wide, and so are slots 1119 and 1120. Between them, slot
        /// 1118 adds 12.
        /// </summary>
        public static string LookupString1117()
        {
            return CachedStrings[1117] ?? DecodeString(1117, 13742, 11);
        }

        public static string LookupString1118()
        {
            return CachedStrings[1118] ?? DecodeString(1118, 13753, 12);
        }

        public static string LookupString1119()
        {
            return CachedStrings[1119] ?? DecodeString(1119, 13765, 11);
        }

        public static string LookupString1120()
        {
            return CachedStrings[1120] ?? DecodeString(1120, 13776, 11);
        }

        public static string LookupString1121()
        {
            return CachedStrings[1121] ?? DecodeString(1121, 13787, 9);
        }

        public static string LookupString1122()
        {
            return CachedStrings[1122] ?? DecodeString(1122, 13796, 15);
        }

        /// <summary>
        /// The last slot in this declaration ends the chain at 13811 + 5 = 13816. Across all 367
        /// slots the covered span is 13816 − 8492 = 5324, which equals the sum of every third
        /// argument in the file.
        /// </summary>
        public static string LookupString1123()
        {
            return CachedStrings[1123] ?? DecodeString(1123, 13811, 5);
        }
    }
}
