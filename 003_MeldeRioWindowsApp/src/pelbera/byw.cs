/*
 * Serves a fixed table of 354 strings from one shared UTF-8 byte buffer, decoding each string the
 * first time it is asked for and remembering the result. Every accessor reads its own slot of the
 * cache array. Only when that slot is null does it hand Decode a slot index, a byte offset and a
 * byte length. Decode turns that slice of data into a string, stores it in the slot and returns
 * it, so each later call is a plain array read. The slices lie end to end, each offset being the
 * previous offset plus the previous length, so together they cover bytes 0 through 5133 with no
 * gap or overlap, and both static arrays must be assigned before the first accessor runs.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace pelbera
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    internal partial class byw
    {
        /// <summary>
        /// Holds the UTF-8 bytes of every string back to back. It must hold at least 5134 bytes,
        /// because the last accessor reads bytes 5124 to 5133. Offsets and lengths count bytes, not
        /// characters, so a slice holding non-ASCII text yields fewer characters than its length.
        /// If this is null when a slot is first decoded, Encoding.GetString throws
        /// ArgumentNullException.
        /// </summary>
        internal static byte[] data;
        /// <summary>
        /// Memo table indexed by slot number, where a null entry means the slot has not been
        /// decoded yet. Indices run from 0 to 353, so the array needs at least 354 elements, or the
        /// read on an accessor's left side throws IndexOutOfRangeException. If the array itself is
        /// null, every accessor throws NullReferenceException before Decode is reached.
        /// </summary>
        internal static string[] cache;

        /// <summary>
        /// Every accessor below follows this pattern: the null-coalescing operator returns the
        /// cached string when the slot is set and calls Decode only otherwise. Slot 0 covers bytes
        /// 0 to 40 (offset 0, length 41). The slot index equals the accessor's position in the
        /// list, running from 0 here to 353 at the end, so no two accessors share a slot.
        /// </summary>
        public static string A() => cache[0] ?? Decode(0, 0, 41);
        /// <summary>
        /// Offset 41 plus length 32 gives 73, the start of the next slice. The same sum links each
        /// pair of neighbouring accessors all the way to the end of the table.
        /// </summary>
        public static string a() => cache[1] ?? Decode(1, 41, 32);
        public static string B() => cache[2] ?? Decode(2, 73, 3);
        public static string b() => cache[3] ?? Decode(3, 76, 39);
        public static string C() => cache[4] ?? Decode(4, 115, 14);
        public static string c() => cache[5] ?? Decode(5, 129, 16);
        public static string D() => cache[6] ?? Decode(6, 145, 27);
        /// <summary>
        /// At 117 bytes this is the longest slice in the table, filling bytes 172 to 288. The
        /// following slice therefore starts at 172 + 117 = 289.
        /// </summary>
        public static string d() => cache[7] ?? Decode(7, 172, 117);
        public static string E() => cache[8] ?? Decode(8, 289, 61);
        public static string e() => cache[9] ?? Decode(9, 350, 41);
        /// <summary>
        /// A length of zero makes GetString return an empty string rather than null. The slot is
        /// filled on the first call, and later calls return it from the cache. The next accessor
        /// starts at the same offset, 391, because this slice uses no bytes.
        /// </summary>
        public static string F() => cache[10] ?? Decode(10, 391, 0);
        /// <summary>
        /// Shares offset 391 with the empty slice before it and spans 22 bytes, ending at 412. Its
        /// neighbour begins at 413.
        /// </summary>
        public static string f() => cache[11] ?? Decode(11, 391, 22);
        public static string G() => cache[12] ?? Decode(12, 413, 19);
        public static string g() => cache[13] ?? Decode(13, 432, 45);
        public static string H() => cache[14] ?? Decode(14, 477, 13);
        public static string h() => cache[15] ?? Decode(15, 490, 18);
        public static string I() => cache[16] ?? Decode(16, 508, 20);
        public static string i() => cache[17] ?? Decode(17, 528, 28);
        public static string J() => cache[18] ?? Decode(18, 556, 16);
        public static string j() => cache[19] ?? Decode(19, 572, 18);
        public static string K() => cache[20] ?? Decode(20, 590, 24);
        public static string k() => cache[21] ?? Decode(21, 614, 28);
        public static string L() => cache[22] ?? Decode(22, 642, 22);
        public static string l() => cache[23] ?? Decode(23, 664, 22);
        public static string M() => cache[24] ?? Decode(24, 686, 13);
        public static string m() => cache[25] ?? Decode(25, 699, 22);
        public static string N() => cache[26] ?? Decode(26, 721, 24);
        public static string n() => cache[27] ?? Decode(27, 745, 25);
        public static string O() => cache[28] ?? Decode(28, 770, 11);
        public static string o() => cache[29] ?? Decode(29, 781, 13);
        public static string P() => cache[30] ?? Decode(30, 794, 7);
        public static string p() => cache[31] ?? Decode(31, 801, 26);
        /// <summary>
        /// Slot 32 is a 4-byte slice at bytes 827 to 830. Slot numbers rise by one while offsets
        /// rise by each length, so the two values grow at different rates, which is why both are
        /// passed to Decode.
        /// </summary>
        public static string Q() => cache[32] ?? Decode(32, 827, 4);
        public static string q() => cache[33] ?? Decode(33, 831, 15);
        public static string R() => cache[34] ?? Decode(34, 846, 27);
        public static string r() => cache[35] ?? Decode(35, 873, 24);
        public static string S() => cache[36] ?? Decode(36, 897, 12);
        public static string s() => cache[37] ?? Decode(37, 909, 22);
        public static string T() => cache[38] ?? Decode(38, 931, 5);
        public static string t() => cache[39] ?? Decode(39, 936, 23);
        public static string U() => cache[40] ?? Decode(40, 959, 22);
        public static string u() => cache[41] ?? Decode(41, 981, 23);
        public static string V() => cache[42] ?? Decode(42, 1004, 37);
        public static string v() => cache[43] ?? Decode(43, 1041, 27);
        public static string W() => cache[44] ?? Decode(44, 1068, 4);
        public static string w() => cache[45] ?? Decode(45, 1072, 10);
        public static string X() => cache[46] ?? Decode(46, 1082, 59);
        public static string x() => cache[47] ?? Decode(47, 1141, 13);
        public static string Y() => cache[48] ?? Decode(48, 1154, 16);
        public static string y() => cache[49] ?? Decode(49, 1170, 43);
        public static string Z() => cache[50] ?? Decode(50, 1213, 23);
        public static string z() => cache[51] ?? Decode(51, 1236, 14);
        public static string aA() => cache[52] ?? Decode(52, 1250, 37);
        public static string aa() => cache[53] ?? Decode(53, 1287, 22);
        public static string aB() => cache[54] ?? Decode(54, 1309, 19);
        public static string ab() => cache[55] ?? Decode(55, 1328, 34);
        public static string aC() => cache[56] ?? Decode(56, 1362, 5);
        public static string ac() => cache[57] ?? Decode(57, 1367, 44);
        public static string aD() => cache[58] ?? Decode(58, 1411, 23);
        public static string ad() => cache[59] ?? Decode(59, 1434, 10);
        public static string aE() => cache[60] ?? Decode(60, 1444, 15);
        public static string ae() => cache[61] ?? Decode(61, 1459, 6);
        public static string aF() => cache[62] ?? Decode(62, 1465, 12);
        public static string af() => cache[63] ?? Decode(63, 1477, 34);
        public static string aG() => cache[64] ?? Decode(64, 1511, 5);
        public static string ag() => cache[65] ?? Decode(65, 1516, 43);
        public static string aH() => cache[66] ?? Decode(66, 1559, 8);
        public static string ah() => cache[67] ?? Decode(67, 1567, 4);
        public static string aI() => cache[68] ?? Decode(68, 1571, 5);
        public static string ai() => cache[69] ?? Decode(69, 1576, 7);
        public static string aJ() => cache[70] ?? Decode(70, 1583, 4);
        public static string aj() => cache[71] ?? Decode(71, 1587, 4);
        /// <summary>
        /// A 100-byte slice, the second longest, covering bytes 1591 to 1690. The next slice begins
        /// at 1691.
        /// </summary>
        public static string aK() => cache[72] ?? Decode(72, 1591, 100);
        public static string ak() => cache[73] ?? Decode(73, 1691, 42);
        public static string aL() => cache[74] ?? Decode(74, 1733, 6);
        public static string al() => cache[75] ?? Decode(75, 1739, 10);
        public static string aM() => cache[76] ?? Decode(76, 1749, 7);
        public static string am() => cache[77] ?? Decode(77, 1756, 6);
        public static string aN() => cache[78] ?? Decode(78, 1762, 4);
        public static string an() => cache[79] ?? Decode(79, 1766, 3);
        public static string aO() => cache[80] ?? Decode(80, 1769, 9);
        public static string ao() => cache[81] ?? Decode(81, 1778, 53);
        public static string aP() => cache[82] ?? Decode(82, 1831, 18);
        public static string ap() => cache[83] ?? Decode(83, 1849, 17);
        public static string aQ() => cache[84] ?? Decode(84, 1866, 23);
        public static string aq() => cache[85] ?? Decode(85, 1889, 26);
        public static string aR() => cache[86] ?? Decode(86, 1915, 4);
        public static string ar() => cache[87] ?? Decode(87, 1919, 7);
        /// <summary>
        /// A one-byte slice at 1926. If that byte is ASCII it decodes to one character. A lone byte
        /// of 0x80 or above is not valid UTF-8, and Encoding.UTF8 puts U+FFFD in its place.
        /// </summary>
        public static string aS() => cache[88] ?? Decode(88, 1926, 1);
        public static string @as() => cache[89] ?? Decode(89, 1927, 6);
        public static string aT() => cache[90] ?? Decode(90, 1933, 8);
        public static string at() => cache[91] ?? Decode(91, 1941, 4);
        public static string aU() => cache[92] ?? Decode(92, 1945, 4);
        public static string au() => cache[93] ?? Decode(93, 1949, 5);
        public static string aV() => cache[94] ?? Decode(94, 1954, 7);
        public static string av() => cache[95] ?? Decode(95, 1961, 5);
        public static string aW() => cache[96] ?? Decode(96, 1966, 3);
        public static string aw() => cache[97] ?? Decode(97, 1969, 6);
        public static string aX() => cache[98] ?? Decode(98, 1975, 5);
        public static string ax() => cache[99] ?? Decode(99, 1980, 5);
        public static string aY() => cache[100] ?? Decode(100, 1985, 4);
        public static string ay() => cache[101] ?? Decode(101, 1989, 6);
        public static string aZ() => cache[102] ?? Decode(102, 1995, 7);
        public static string az() => cache[103] ?? Decode(103, 2002, 3);
        public static string BA() => cache[104] ?? Decode(104, 2005, 3);
        public static string Ba() => cache[105] ?? Decode(105, 2008, 12);
        /// <summary>
        /// A 50-byte slice from 2020 to 2069. 2020 + 50 = 2070 is where the next accessor reads.
        /// </summary>
        public static string BB() => cache[106] ?? Decode(106, 2020, 50);
        public static string Bb() => cache[107] ?? Decode(107, 2070, 11);
        public static string BC() => cache[108] ?? Decode(108, 2081, 3);
        public static string Bc() => cache[109] ?? Decode(109, 2084, 7);
        public static string BD() => cache[110] ?? Decode(110, 2091, 10);
        public static string Bd() => cache[111] ?? Decode(111, 2101, 16);
        public static string BE() => cache[112] ?? Decode(112, 2117, 10);
        public static string Be() => cache[113] ?? Decode(113, 2127, 12);
        public static string BF() => cache[114] ?? Decode(114, 2139, 12);
        public static string Bf() => cache[115] ?? Decode(115, 2151, 15);
        public static string BG() => cache[116] ?? Decode(116, 2166, 11);
        public static string Bg() => cache[117] ?? Decode(117, 2177, 12);
        public static string BH() => cache[118] ?? Decode(118, 2189, 16);
        public static string Bh() => cache[119] ?? Decode(119, 2205, 9);
        public static string BI() => cache[120] ?? Decode(120, 2214, 11);
        public static string Bi() => cache[121] ?? Decode(121, 2225, 10);
        public static string BJ() => cache[122] ?? Decode(122, 2235, 14);
        public static string Bj() => cache[123] ?? Decode(123, 2249, 8);
        public static string BK() => cache[124] ?? Decode(124, 2257, 10);
        public static string Bk() => cache[125] ?? Decode(125, 2267, 12);
        public static string BL() => cache[126] ?? Decode(126, 2279, 6);
        public static string Bl() => cache[127] ?? Decode(127, 2285, 5);
        public static string BM() => cache[128] ?? Decode(128, 2290, 4);
        public static string Bm() => cache[129] ?? Decode(129, 2294, 10);
        /// <summary>
        /// An 80-byte slice, bytes 2304 to 2383. Because lengths count bytes, the decoded string
        /// has fewer than 80 characters if the slice holds multi-byte sequences.
        /// </summary>
        public static string BN() => cache[130] ?? Decode(130, 2304, 80);
        public static string Bn() => cache[131] ?? Decode(131, 2384, 6);
        public static string BO() => cache[132] ?? Decode(132, 2390, 10);
        public static string Bo() => cache[133] ?? Decode(133, 2400, 10);
        public static string BP() => cache[134] ?? Decode(134, 2410, 10);
        public static string Bp() => cache[135] ?? Decode(135, 2420, 8);
        public static string BQ() => cache[136] ?? Decode(136, 2428, 19);
        public static string Bq() => cache[137] ?? Decode(137, 2447, 40);
        public static string BR() => cache[138] ?? Decode(138, 2487, 7);
        public static string Br() => cache[139] ?? Decode(139, 2494, 5);
        public static string BS() => cache[140] ?? Decode(140, 2499, 6);
        public static string Bs() => cache[141] ?? Decode(141, 2505, 1);
        public static string BT() => cache[142] ?? Decode(142, 2506, 14);
        /// <summary>
        /// A 79-byte slice from 2520 to 2598. The following 2-byte slice starts at 2599.
        /// </summary>
        public static string Bt() => cache[143] ?? Decode(143, 2520, 79);
        /// <summary>
        /// Two bytes, at 2599 and 2600. Even a string this short costs one Decode call on first use
        /// and an array read after that.
        /// </summary>
        public static string BU() => cache[144] ?? Decode(144, 2599, 2);
        public static string Bu() => cache[145] ?? Decode(145, 2601, 10);
        public static string BV() => cache[146] ?? Decode(146, 2611, 1);
        public static string Bv() => cache[147] ?? Decode(147, 2612, 4);
        public static string BW() => cache[148] ?? Decode(148, 2616, 4);
        public static string Bw() => cache[149] ?? Decode(149, 2620, 12);
        public static string BX() => cache[150] ?? Decode(150, 2632, 7);
        public static string Bx() => cache[151] ?? Decode(151, 2639, 1);
        public static string BY() => cache[152] ?? Decode(152, 2640, 10);
        public static string By() => cache[153] ?? Decode(153, 2650, 9);
        public static string BZ() => cache[154] ?? Decode(154, 2659, 19);
        public static string Bz() => cache[155] ?? Decode(155, 2678, 4);
        public static string bA() => cache[156] ?? Decode(156, 2682, 4);
        public static string ba() => cache[157] ?? Decode(157, 2686, 17);
        public static string bB() => cache[158] ?? Decode(158, 2703, 1);
        public static string bb() => cache[159] ?? Decode(159, 2704, 9);
        public static string bC() => cache[160] ?? Decode(160, 2713, 10);
        public static string bc() => cache[161] ?? Decode(161, 2723, 3);
        public static string bD() => cache[162] ?? Decode(162, 2726, 6);
        public static string bd() => cache[163] ?? Decode(163, 2732, 9);
        public static string bE() => cache[164] ?? Decode(164, 2741, 8);
        public static string be() => cache[165] ?? Decode(165, 2749, 2);
        public static string bF() => cache[166] ?? Decode(166, 2751, 4);
        public static string bf() => cache[167] ?? Decode(167, 2755, 4);
        public static string bG() => cache[168] ?? Decode(168, 2759, 11);
        public static string bg() => cache[169] ?? Decode(169, 2770, 4);
        public static string bH() => cache[170] ?? Decode(170, 2774, 10);
        public static string bh() => cache[171] ?? Decode(171, 2784, 14);
        public static string bI() => cache[172] ?? Decode(172, 2798, 23);
        public static string bi() => cache[173] ?? Decode(173, 2821, 3);
        public static string bJ() => cache[174] ?? Decode(174, 2824, 3);
        public static string bj() => cache[175] ?? Decode(175, 2827, 3);
        public static string bK() => cache[176] ?? Decode(176, 2830, 10);
        public static string bk() => cache[177] ?? Decode(177, 2840, 4);
        public static string bL() => cache[178] ?? Decode(178, 2844, 5);
        public static string bl() => cache[179] ?? Decode(179, 2849, 2);
        /// <summary>
        /// Two neighbouring one-byte slices, at 2851 and 2852. Each is cached in its own slot, 180
        /// and 181.
        /// </summary>
        public static string bM() => cache[180] ?? Decode(180, 2851, 1);
        public static string bm() => cache[181] ?? Decode(181, 2852, 1);
        public static string bN() => cache[182] ?? Decode(182, 2853, 13);
        public static string bn() => cache[183] ?? Decode(183, 2866, 2);
        public static string bO() => cache[184] ?? Decode(184, 2868, 4);
        public static string bo() => cache[185] ?? Decode(185, 2872, 2);
        public static string bP() => cache[186] ?? Decode(186, 2874, 10);
        public static string bp() => cache[187] ?? Decode(187, 2884, 2);
        public static string bQ() => cache[188] ?? Decode(188, 2886, 2);
        public static string bq() => cache[189] ?? Decode(189, 2888, 1);
        public static string bR() => cache[190] ?? Decode(190, 2889, 5);
        public static string br() => cache[191] ?? Decode(191, 2894, 2);
        public static string bS() => cache[192] ?? Decode(192, 2896, 3);
        public static string bs() => cache[193] ?? Decode(193, 2899, 6);
        public static string bT() => cache[194] ?? Decode(194, 2905, 3);
        public static string bt() => cache[195] ?? Decode(195, 2908, 3);
        public static string bU() => cache[196] ?? Decode(196, 2911, 3);
        public static string bu() => cache[197] ?? Decode(197, 2914, 5);
        public static string bV() => cache[198] ?? Decode(198, 2919, 6);
        public static string bv() => cache[199] ?? Decode(199, 2925, 2);
        public static string bW() => cache[200] ?? Decode(200, 2927, 2);
        public static string bw() => cache[201] ?? Decode(201, 2929, 2);
        public static string bX() => cache[202] ?? Decode(202, 2931, 7);
        public static string bx() => cache[203] ?? Decode(203, 2938, 14);
        public static string bY() => cache[204] ?? Decode(204, 2952, 1);
        public static string by() => cache[205] ?? Decode(205, 2953, 25);
        public static string bZ() => cache[206] ?? Decode(206, 2978, 34);
        public static string bz() => cache[207] ?? Decode(207, 3012, 3);
        public static string CA() => cache[208] ?? Decode(208, 3015, 7);
        public static string Ca() => cache[209] ?? Decode(209, 3022, 7);
        /// <summary>
        /// A 47-byte slice, bytes 3029 to 3075. The next slice starts at 3076.
        /// </summary>
        public static string CB() => cache[210] ?? Decode(210, 3029, 47);
        public static string Cb() => cache[211] ?? Decode(211, 3076, 18);
        public static string CC() => cache[212] ?? Decode(212, 3094, 15);
        /// <summary>
        /// Four long slices follow in a row: 66, 70, 71 and 66 bytes, starting at 3109, 3175, 3245
        /// and 3316. Each start is the previous start plus its length, for example 3109 + 66 =
        /// 3175.
        /// </summary>
        public static string Cc() => cache[213] ?? Decode(213, 3109, 66);
        public static string CD() => cache[214] ?? Decode(214, 3175, 70);
        public static string Cd() => cache[215] ?? Decode(215, 3245, 71);
        public static string CE() => cache[216] ?? Decode(216, 3316, 66);
        public static string Ce() => cache[217] ?? Decode(217, 3382, 10);
        public static string CF() => cache[218] ?? Decode(218, 3392, 15);
        public static string Cf() => cache[219] ?? Decode(219, 3407, 10);
        public static string CG() => cache[220] ?? Decode(220, 3417, 10);
        public static string Cg() => cache[221] ?? Decode(221, 3427, 15);
        public static string CH() => cache[222] ?? Decode(222, 3442, 12);
        public static string Ch() => cache[223] ?? Decode(223, 3454, 8);
        public static string CI() => cache[224] ?? Decode(224, 3462, 12);
        public static string Ci() => cache[225] ?? Decode(225, 3474, 14);
        public static string CJ() => cache[226] ?? Decode(226, 3488, 9);
        public static string Cj() => cache[227] ?? Decode(227, 3497, 14);
        public static string CK() => cache[228] ?? Decode(228, 3511, 10);
        public static string Ck() => cache[229] ?? Decode(229, 3521, 11);
        public static string CL() => cache[230] ?? Decode(230, 3532, 9);
        public static string Cl() => cache[231] ?? Decode(231, 3541, 8);
        public static string CM() => cache[232] ?? Decode(232, 3549, 15);
        public static string Cm() => cache[233] ?? Decode(233, 3564, 11);
        public static string CN() => cache[234] ?? Decode(234, 3575, 12);
        public static string Cn() => cache[235] ?? Decode(235, 3587, 14);
        public static string CO() => cache[236] ?? Decode(236, 3601, 18);
        public static string Co() => cache[237] ?? Decode(237, 3619, 16);
        public static string CP() => cache[238] ?? Decode(238, 3635, 17);
        public static string Cp() => cache[239] ?? Decode(239, 3652, 16);
        public static string CQ() => cache[240] ?? Decode(240, 3668, 8);
        public static string Cq() => cache[241] ?? Decode(241, 3676, 20);
        public static string CR() => cache[242] ?? Decode(242, 3696, 10);
        public static string Cr() => cache[243] ?? Decode(243, 3706, 13);
        public static string CS() => cache[244] ?? Decode(244, 3719, 12);
        public static string Cs() => cache[245] ?? Decode(245, 3731, 15);
        public static string CT() => cache[246] ?? Decode(246, 3746, 23);
        public static string Ct() => cache[247] ?? Decode(247, 3769, 14);
        public static string CU() => cache[248] ?? Decode(248, 3783, 22);
        public static string Cu() => cache[249] ?? Decode(249, 3805, 18);
        public static string CV() => cache[250] ?? Decode(250, 3823, 17);
        public static string Cv() => cache[251] ?? Decode(251, 3840, 20);
        public static string CW() => cache[252] ?? Decode(252, 3860, 20);
        public static string Cw() => cache[253] ?? Decode(253, 3880, 12);
        public static string CX() => cache[254] ?? Decode(254, 3892, 13);
        public static string Cx() => cache[255] ?? Decode(255, 3905, 10);
        public static string CY() => cache[256] ?? Decode(256, 3915, 19);
        public static string Cy() => cache[257] ?? Decode(257, 3934, 18);
        public static string CZ() => cache[258] ?? Decode(258, 3952, 15);
        public static string Cz() => cache[259] ?? Decode(259, 3967, 15);
        public static string cA() => cache[260] ?? Decode(260, 3982, 17);
        public static string ca() => cache[261] ?? Decode(261, 3999, 16);
        public static string cB() => cache[262] ?? Decode(262, 4015, 16);
        public static string cb() => cache[263] ?? Decode(263, 4031, 16);
        public static string cC() => cache[264] ?? Decode(264, 4047, 24);
        public static string cc() => cache[265] ?? Decode(265, 4071, 30);
        public static string cD() => cache[266] ?? Decode(266, 4101, 25);
        public static string cd() => cache[267] ?? Decode(267, 4126, 27);
        public static string cE() => cache[268] ?? Decode(268, 4153, 29);
        public static string ce() => cache[269] ?? Decode(269, 4182, 16);
        public static string cF() => cache[270] ?? Decode(270, 4198, 12);
        public static string cf() => cache[271] ?? Decode(271, 4210, 20);
        public static string cG() => cache[272] ?? Decode(272, 4230, 20);
        public static string cg() => cache[273] ?? Decode(273, 4250, 15);
        public static string cH() => cache[274] ?? Decode(274, 4265, 17);
        public static string ch() => cache[275] ?? Decode(275, 4282, 15);
        public static string cI() => cache[276] ?? Decode(276, 4297, 17);
        public static string ci() => cache[277] ?? Decode(277, 4314, 21);
        public static string cJ() => cache[278] ?? Decode(278, 4335, 25);
        public static string cj() => cache[279] ?? Decode(279, 4360, 13);
        public static string cK() => cache[280] ?? Decode(280, 4373, 20);
        public static string ck() => cache[281] ?? Decode(281, 4393, 18);
        public static string cL() => cache[282] ?? Decode(282, 4411, 17);
        public static string cl() => cache[283] ?? Decode(283, 4428, 13);
        public static string cM() => cache[284] ?? Decode(284, 4441, 5);
        public static string cm() => cache[285] ?? Decode(285, 4446, 14);
        public static string cN() => cache[286] ?? Decode(286, 4460, 14);
        public static string cn() => cache[287] ?? Decode(287, 4474, 10);
        public static string cO() => cache[288] ?? Decode(288, 4484, 19);
        public static string co() => cache[289] ?? Decode(289, 4503, 2);
        /// <summary>
        /// A 55-byte slice, bytes 4505 to 4559. It comes directly after a 2-byte slice that fills
        /// 4503 and 4504.
        /// </summary>
        public static string cP() => cache[290] ?? Decode(290, 4505, 55);
        public static string cp() => cache[291] ?? Decode(291, 4560, 7);
        public static string cQ() => cache[292] ?? Decode(292, 4567, 12);
        public static string cq() => cache[293] ?? Decode(293, 4579, 3);
        public static string cR() => cache[294] ?? Decode(294, 4582, 7);
        public static string cr() => cache[295] ?? Decode(295, 4589, 3);
        public static string cS() => cache[296] ?? Decode(296, 4592, 3);
        public static string cs() => cache[297] ?? Decode(297, 4595, 4);
        public static string cT() => cache[298] ?? Decode(298, 4599, 9);
        public static string ct() => cache[299] ?? Decode(299, 4608, 4);
        public static string cU() => cache[300] ?? Decode(300, 4612, 6);
        /// <summary>
        /// A 53-byte slice starting at 4618. 4618 + 53 = 4671 is the offset of the 6-byte slice
        /// that follows.
        /// </summary>
        public static string cu() => cache[301] ?? Decode(301, 4618, 53);
        public static string cV() => cache[302] ?? Decode(302, 4671, 6);
        public static string cv() => cache[303] ?? Decode(303, 4677, 49);
        /// <summary>
        /// One byte at 4726, directly after the 49-byte slice that fills bytes 4677 to 4725.
        /// </summary>
        public static string cW() => cache[304] ?? Decode(304, 4726, 1);
        public static string cw() => cache[305] ?? Decode(305, 4727, 8);
        public static string cX() => cache[306] ?? Decode(306, 4735, 2);
        public static string cx() => cache[307] ?? Decode(307, 4737, 36);
        public static string cY() => cache[308] ?? Decode(308, 4773, 13);
        public static string cy() => cache[309] ?? Decode(309, 4786, 15);
        public static string cZ() => cache[310] ?? Decode(310, 4801, 14);
        public static string cz() => cache[311] ?? Decode(311, 4815, 16);
        public static string DA() => cache[312] ?? Decode(312, 4831, 30);
        public static string Da() => cache[313] ?? Decode(313, 4861, 5);
        public static string DB() => cache[314] ?? Decode(314, 4866, 12);
        public static string Db() => cache[315] ?? Decode(315, 4878, 9);
        public static string DC() => cache[316] ?? Decode(316, 4887, 36);
        public static string Dc() => cache[317] ?? Decode(317, 4923, 9);
        public static string DD() => cache[318] ?? Decode(318, 4932, 4);
        public static string Dd() => cache[319] ?? Decode(319, 4936, 1);
        public static string DE() => cache[320] ?? Decode(320, 4937, 5);
        public static string De() => cache[321] ?? Decode(321, 4942, 3);
        public static string DF() => cache[322] ?? Decode(322, 4945, 3);
        /// <summary>
        /// From offset 4945 onward comes a run of short 3-, 4- and 5-byte slices. The offsets still
        /// advance by each length, for example 4945 + 3 = 4948 and 4993 + 4 = 4997.
        /// </summary>
        public static string Df() => cache[323] ?? Decode(323, 4948, 3);
        public static string DG() => cache[324] ?? Decode(324, 4951, 3);
        public static string Dg() => cache[325] ?? Decode(325, 4954, 3);
        public static string DH() => cache[326] ?? Decode(326, 4957, 3);
        public static string Dh() => cache[327] ?? Decode(327, 4960, 4);
        public static string DI() => cache[328] ?? Decode(328, 4964, 4);
        public static string Di() => cache[329] ?? Decode(329, 4968, 4);
        public static string DJ() => cache[330] ?? Decode(330, 4972, 4);
        public static string Dj() => cache[331] ?? Decode(331, 4976, 5);
        public static string DK() => cache[332] ?? Decode(332, 4981, 4);
        public static string Dk() => cache[333] ?? Decode(333, 4985, 4);
        public static string DL() => cache[334] ?? Decode(334, 4989, 4);
        public static string Dl() => cache[335] ?? Decode(335, 4993, 4);
        public static string DM() => cache[336] ?? Decode(336, 4997, 5);
        public static string Dm() => cache[337] ?? Decode(337, 5002, 4);
        public static string DN() => cache[338] ?? Decode(338, 5006, 5);
        public static string Dn() => cache[339] ?? Decode(339, 5011, 4);
        public static string DO() => cache[340] ?? Decode(340, 5015, 10);
        public static string Do() => cache[341] ?? Decode(341, 5025, 8);
        public static string DP() => cache[342] ?? Decode(342, 5033, 10);
        public static string Dp() => cache[343] ?? Decode(343, 5043, 12);
        public static string DQ() => cache[344] ?? Decode(344, 5055, 6);
        /// <summary>
        /// Slots 345 and 347 each read a single byte, at 5061 and 5066. Between them lies a 4-byte
        /// slice at bytes 5062 to 5065.
        /// </summary>
        public static string Dq() => cache[345] ?? Decode(345, 5061, 1);
        public static string DR() => cache[346] ?? Decode(346, 5062, 4);
        public static string Dr() => cache[347] ?? Decode(347, 5066, 1);
        public static string DS() => cache[348] ?? Decode(348, 5067, 13);
        public static string Ds() => cache[349] ?? Decode(349, 5080, 16);
        public static string DT() => cache[350] ?? Decode(350, 5096, 9);
        public static string Dt() => cache[351] ?? Decode(351, 5105, 9);
        public static string DU() => cache[352] ?? Decode(352, 5114, 10);
        /// <summary>
        /// The last slot, 353, reads bytes 5124 to 5133. A new entry would need slot 354 at offset
        /// 5134 and a cache array of at least 355 elements. Changing any length earlier in the
        /// table shifts every later offset by the same amount.
        /// </summary>
        public static string Du() => cache[353] ?? Decode(353, 5124, 10);

        /// <summary>
        /// Converts the bytes data[offset] through data[offset + length - 1] from UTF-8 and stores
        /// the result in cache[index]. It does not check the cache itself, because the accessors do
        /// that before calling it. The slot and the byte range arrive separately, so each accessor
        /// must pair its own slot with its own slice. If two accessors shared an index, each would
        /// overwrite the other's cached value, and either could then return the other's text.
        /// </summary>
        private static string Decode(int index, int offset, int length)
        {
            // Throws ArgumentOutOfRangeException when offset or length is negative or when offset
            // + length passes the end of data. Nothing is stored in that case, so a later call
            // tries again. Invalid byte sequences do not throw, because Encoding.UTF8 uses a
            // replacement fallback and puts U+FFFD in their place.
            string value = Encoding.UTF8.GetString(data, offset, length);
            // Storing the result makes the accessor's ?? short-circuit on every later call. No
            // lock is taken, so two threads calling the same accessor for the first time may both
            // decode and both store. Each stores a string with the same characters, and the later
            // write replaces the earlier one.
            cache[index] = value;
            // Returns the newly decoded string directly rather than reading cache[index] again.
            return value;
        }
    }
}
