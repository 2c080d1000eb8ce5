/*
 * Gathers several hundred named unsigned 32-bit constants into one static class with no fields,
 * state or methods, so other code uses them only by name and no call order applies. Every name
 * ends in a four-character suffix, and members that share a suffix are mostly declared together.
 * The suffix does not put a value in any particular numeric range. Values are not unique: many
 * name stems appear under two suffixes with the same number, while other same-stem pairs differ,
 * so the full name, not the stem, selects the value. Because they are const, the values are copied
 * into calling code at compile time.
 */
namespace RENMENO.Data.Odb.Types
{
  /// <summary>
  /// Every member is a public const uint, so nothing is computed at run time and the static class
  /// cannot be instantiated. The values lie between 2181120 (OperationHealth6180) and 11629056
  /// (NameplateCmpProtConvSusyId6802), inside int's range. C# still has no implicit uint-to-int
  /// conversion, even for constants, so storing one in an int needs an explicit cast, which loses
  /// nothing for these values. Because const values are inlined, an already-built assembly that
  /// uses a changed number keeps the old value until it is recompiled.
  /// </summary>
  public static class LriDef
  {
    /// <summary>
    /// The first block mixes the 6400, 6402, 6404 and 6406 suffixes and then switches to 6200 from
    /// GridMsTotW6200 on. Neighbouring values here are not evenly spaced: TotWhOut is 2490624 and
    /// DyWhOut is 2499072. No constant can be computed from another by an offset.
    /// </summary>
    public const uint MeteringTotWhOut6400 = 2490624;
    public const uint MeteringDyWhOut6400 = 2499072;
    public const uint MeteringTotWhIn6400 = 4595456;
    /// <summary>
    /// The series OperationEvtCnt Usr, Istl, Svc and Dvlp runs 6392832, 6393088, 6393344, 6393600,
    /// 256 apart, while the suffix goes 6400, 6402, 6404, 6406. NameplateAvalGrp and AcsPwd follow
    /// the same Usr, Istl, Svc, Dvlp pattern with the 6800 to 6806 suffixes.
    /// </summary>
    public const uint OperationEvtCntUsr6400 = 6392832;
    public const uint MeteringTotOpTms6400 = 4599296;
    public const uint MeteringTotFeedTms6400 = 4599552;
    public const uint OperationEvtCntIstl6402 = 6393088;
    /// <summary>
    /// The three grid-switch counter names differ in value and suffix: GriSwCnt6402 is 6713088,
    /// AbsGriSwCnt6404 is 6383360 and GriSwCntSet6802 is 8791040. A name that adds Abs or Set is a
    /// separate number, not an offset of the plain one.
    /// </summary>
    public const uint OperationGriSwCnt6402 = 6713088;
    public const uint OperationEvtCntSvc6404 = 6393344;
    /// <summary>
    /// Declaration order does not follow value order. AbsWhOut (4398848) is declared after AbsWhIn
    /// (4399104) but is 256 lower, and AbsFeedTms sits below AbsOpTms the same way. Code must not
    /// assume that neighbouring declarations are sorted.
    /// </summary>
    public const uint MeteringAbsWhIn6404 = 4399104;
    public const uint MeteringAbsWhOut6404 = 4398848;
    public const uint MeteringAbsOpTms6404 = 4401920;
    public const uint MeteringAbsFeedTms6404 = 4401664;
    public const uint OperationAbsGriSwCnt6404 = 6383360;
    /// <summary>
    /// The five fan counters rise by 256 in the order Cab1, Cab2, Hs, Trf1, Trf2, from 6504960 to
    /// 6505984. The matching Set constants near the 6802 block keep the same order and spacing from
    /// 8606464.
    /// </summary>
    public const uint CoolsysFanCab1AbsOpTms6404 = 6504960;
    public const uint CoolsysFanCab2AbsOpTms6404 = 6505216;
    public const uint CoolsysFanHsAbsOpTms6404 = 6505472;
    public const uint CoolsysFanTrf1AbsOpTms6404 = 6505728;
    public const uint CoolsysFanTrf2AbsOpTms6404 = 6505984;
    public const uint OperationDatStoCnt6404 = 6514432;
    public const uint OperationEvtCntDvlp6406 = 6393600;
    /// <summary>
    /// Every grid measurement from here through GridMsVAphsC6200 has the same value as its 6100
    /// twin further down. For example, GridMsTotW6200 and GridMsTotW6100 are both 2506496. Two such
    /// twins cannot both be case labels in one switch, because C# rejects duplicate case values. A
    /// value-to-name lookup built from this class meets the same key twice.
    /// </summary>
    public const uint GridMsTotW6200 = 2506496;
    /// <summary>
    /// These two share their values with DcMsVol6310 and DcMsAmp6310 (6627072 and 6627584), not
    /// with the 6300 or 6380 members of the same stem.
    /// </summary>
    public const uint DcMsVol6200 = 6627072;
    public const uint DcMsAmp6200 = 6627584;
    /// <summary>
    /// Each per-phase triple steps by 256 from phase A to phase C. For example, WphsA, WphsB and
    /// WphsC are 4603904, 4604160 and 4604416. The PhV and A triples below have the same shape.
    /// </summary>
    public const uint GridMsWphsA6200 = 4603904;
    public const uint GridMsWphsB6200 = 4604160;
    public const uint GridMsWphsC6200 = 4604416;
    public const uint GridMsPhVphsA6200 = 4605952;
    public const uint GridMsPhVphsB6200 = 4606208;
    public const uint GridMsPhVphsC6200 = 4606464;
    /// <summary>
    /// The total-current constant 6704896 is far from its phase members at 4608000 and up. The
    /// totals for VAr and VA, however, sit exactly 256 below their phase-A members: 6708992 is
    /// followed by 6709248.
    /// </summary>
    public const uint GridMsTotA6200 = 6704896;
    public const uint GridMsAphsA6200 = 4608000;
    public const uint GridMsAphsB6200 = 4608256;
    public const uint GridMsAphsC6200 = 4608512;
    public const uint GridMsHz6200 = 4609792;
    public const uint GridMsTotVAr6200 = 6708992;
    public const uint GridMsVArphsA6200 = 6709248;
    public const uint GridMsVArphsB6200 = 6709504;
    public const uint GridMsVArphsC6200 = 6709760;
    public const uint GridMsTotVA6200 = 6711040;
    public const uint GridMsVAphsA6200 = 6711296;
    public const uint GridMsVAphsB6200 = 6711552;
    public const uint GridMsVAphsC6200 = 6711808;
    /// <summary>
    /// DcMsWatt6200 is 4529664, but DcMsWatt6100 is 2432512, the same as the 6300 and 6380
    /// versions. A DcMsWatt name taken with the wrong suffix gives a different number without any
    /// compile error.
    /// </summary>
    public const uint DcMsWatt6200 = 4529664;
    /// <summary>
    /// The Nom isolation pair (4557312, 4557568) is unrelated in value to IsolationFltA6102 and
    /// IsolationLeakRis6102 (2444800, 2445056), though both pairs are 256 apart internally.
    /// </summary>
    public const uint IsolationFltANom6200 = 4557312;
    public const uint IsolationLeakRisNom6200 = 4557568;
    /// <summary>
    /// GridMsVolNom6200 is 4618752, exactly 256 below PhVNomphsA, and the phases then rise by 256.
    /// The ANom group further on repeats this shape from its total at 4620800.
    /// </summary>
    public const uint GridMsVolNom6200 = 4618752;
    public const uint GridMsPhVNomphsA6200 = 4619008;
    public const uint GridMsPhVNomphsB6200 = 4619264;
    public const uint GridMsPhVNomphsC6200 = 4619520;
    public const uint GridMsHzNom6200 = 4623104;
    /// <summary>
    /// The plain, Set and LimSet names under TotWNom have unrelated values (2520320, 6722560,
    /// 6722816). A Set name therefore cannot be derived from its base name's value.
    /// </summary>
    public const uint GridMsTotWNom6200 = 2520320;
    public const uint GridMsTotWNomSet6200 = 6722560;
    public const uint GridMsTotWNomLimSet6200 = 6722816;
    public const uint GridMsTotVArNom6200 = 6720512;
    public const uint GridMsTotVArNomSet6200 = 6723072;
    public const uint GridMsTotANom6200 = 4620800;
    public const uint GridMsANomphsA6200 = 4621056;
    public const uint GridMsANomphsB6200 = 4621312;
    public const uint GridMsANomphsC6200 = 4621568;
    public const uint CoolsysTmpNom6200 = 2324224;
    /// <summary>
    /// The nine environment constants here equal their 6100 twins exactly. The 6600 environment
    /// block shares only EnvExInsol (5197312). EnvTotInsol6600 is 5196544, not 3099392, and the
    /// 6600 direct, diffuse and wind values differ too.
    /// </summary>
    public const uint EnvTmpVal6200 = 3087872;
    public const uint EnvTmpValMax6200 = 7282432;
    public const uint EnvTotInsol6200 = 3099392;
    public const uint EnvDifInsol6200 = 5197056;
    public const uint EnvDirInsol6200 = 5196800;
    public const uint EnvExInsol6200 = 5197312;
    public const uint EnvHorWSpd6200 = 3111424;
    public const uint EnvHmdt6200 = 5214208;
    public const uint EnvPres6200 = 5214464;
    /// <summary>
    /// This member is declared at the end of the 6200 group. Its value, 4617728, lies below the Nom
    /// run that starts at 4618752.
    /// </summary>
    public const uint GridMsTotVANom6200 = 4617728;

    /// <summary>
    /// The 6100 block begins by repeating the 6200 grid values one for one. Changing a number on
    /// one side does not change its twin.
    /// </summary>
    public const uint GridMsTotW6100 = 2506496;
    public const uint GridMsWphsA6100 = 4603904;
    public const uint GridMsWphsB6100 = 4604160;
    public const uint GridMsWphsC6100 = 4604416;
    public const uint GridMsPhVphsA6100 = 4605952;
    public const uint GridMsPhVphsB6100 = 4606208;
    public const uint GridMsPhVphsC6100 = 4606464;
    public const uint GridMsTotA6100 = 6704896;
    public const uint GridMsAphsA6100 = 4608000;
    public const uint GridMsAphsB6100 = 4608256;
    public const uint GridMsAphsC6100 = 4608512;
    public const uint GridMsHz6100 = 4609792;
    public const uint GridMsTotVAr6100 = 6708992;
    public const uint GridMsVArphsA6100 = 6709248;
    public const uint GridMsVArphsB6100 = 6709504;
    public const uint GridMsVArphsC6100 = 6709760;
    public const uint GridMsTotVA6100 = 6711040;
    public const uint GridMsVAphsA6100 = 6711296;
    public const uint GridMsVAphsB6100 = 6711552;
    public const uint GridMsVAphsC6100 = 6711808;
    public const uint DcMsWatt6100 = 2432512;
    /// <summary>
    /// OperationEvtEvtNoShrt6100 and OperationEvtEvtNo6106 are 4292352 and 4292608, adjacent at a
    /// step of 256 despite different suffixes.
    /// </summary>
    public const uint OperationEvtEvtNoShrt6100 = 4292352;
    public const uint OperationRmgTms6100 = 4285952;
    /// <summary>
    /// The three health-state constants Ok, Wrn and Alm rise by 256 from 4267520.
    /// OperationHealth6180, the smallest value in the class, is a separate number.
    /// </summary>
    public const uint OperationHealthSttOk6100 = 4267520;
    public const uint OperationHealthSttWrn6100 = 4267776;
    public const uint OperationHealthSttAlm6100 = 4268032;
    public const uint EnvTmpVal6100 = 3087872;
    public const uint EnvTmpValMax6100 = 7282432;
    public const uint EnvTotInsol6100 = 3099392;
    public const uint EnvDifInsol6100 = 5197056;
    public const uint EnvDirInsol6100 = 5196800;
    public const uint EnvExInsol6100 = 5197312;
    public const uint EnvHorWSpd6100 = 3111424;
    public const uint EnvHmdt6100 = 5214208;
    public const uint EnvPres6100 = 5214464;
    /// <summary>
    /// These two equal MdulTmpVal6600 and MdulTmpValMax6600 (3088384 and 7282944), so the
    /// module-temperature names are also duplicated across suffixes.
    /// </summary>
    public const uint MdulTmpVal6100 = 3088384;
    public const uint MdulTmpValMax6100 = 7282944;
    /// <summary>
    /// The eight adapter members follow a fixed order: Bt RAA, Bt DAA, Eth RAA, Eth DAA, Ser RAA,
    /// Ser DAA, Spdwr RAA, Spdwr DAA. Each is 256 above the previous, from 4857344 to 4859136. The
    /// Flt, Stt, NetId, Evt, Cmd, ConnNd and NdLst series below use the same order and step, so a
    /// series can be checked by adding 1792 to its first value.
    /// </summary>
    public const uint AdptBtRAAAdptConnQual6100 = 4857344;
    public const uint AdptBtDAAAdptConnQual6100 = 4857600;
    public const uint AdptEthRAAAdptConnQual6100 = 4857856;
    public const uint AdptEthDAAAdptConnQual6100 = 4858112;
    public const uint AdptSerRAAAdptConnQual6100 = 4858368;
    public const uint AdptSerDAAAdptConnQual6100 = 4858624;
    public const uint AdptSpdwrRAAAdptConnQual6100 = 4858880;
    public const uint AdptSpdwrDAAAdptConnQual6100 = 4859136;
    /// <summary>
    /// Each auxiliary temperature's Val and ValMax are 256 apart and adjacent: Aux1 is 4404736 and
    /// 4404992, Aux2 is 4405248 and 4405504. They fall between the 6104 ValMax members for Tr and
    /// Hs1.
    /// </summary>
    public const uint CoolsysAux1TmpVal6102 = 4404736;
    public const uint CoolsysAux1TmpValMax6102 = 4404992;
    public const uint CoolsysAux2TmpVal6102 = 4405248;
    public const uint CoolsysAux2TmpValMax6102 = 4405504;
    public const uint IsolationFltA6102 = 2444800;
    public const uint IsolationLeakRis6102 = 2445056;
    /// <summary>
    /// Each 6104 Val member lies in the 65xxxxx range, while its ValMax partner lies in the 44xxxxx
    /// range. For example, CabTmpVal is 6500864 and CabTmpValMax is 4403968, so a pair is not
    /// adjacent the way the auxiliary pairs are.
    /// </summary>
    public const uint CoolsysCabTmpVal6104 = 6500864;
    public const uint CoolsysCabTmpValMax6104 = 4403968;
    public const uint CoolsysHs1TmpVal6104 = 6502912;
    public const uint CoolsysHs1TmpValMax6104 = 4406016;
    public const uint CoolsysHs2TmpVal6104 = 6503424;
    public const uint CoolsysHs2TmpValMax6104 = 4406528;
    public const uint CoolsysTrTmpVal6104 = 6501376;
    public const uint CoolsysTrTmpValMax6104 = 4404480;
    public const uint CoolsysInverterTmpVal6104 = 6503936;
    public const uint CoolsysInverterTmpValMax6104 = 4407040;
    public const uint CoolsysPcbTmpVal6104 = 6504448;
    public const uint CoolsysPcbTmpValMax6104 = 4407552;
    /// <summary>
    /// InverterDclVolSpt6106, InverterDclVol6104 and OperationDatStoCnt6404 are 6513920, 6514176
    /// and 6514432, consecutive at a step of 256 across three suffixes. This shows that the suffix
    /// does not mark a value range.
    /// </summary>
    public const uint InverterDclVol6104 = 6514176;
    public const uint CoolsysBstConv1TmpVal6104 = 6506240;
    public const uint CoolsysBstConv1TmpValMax6104 = 4409344;
    public const uint CoolsysBstConv2TmpVal6104 = 6506752;
    public const uint CoolsysBstConv2TmpValMax6104 = 4409856;
    public const uint OperationEvtEvtNo6106 = 4292608;
    /// <summary>
    /// The two plant-acquisition constants are 256 apart (6520320 and 6520576).
    /// </summary>
    public const uint PlntAcqCnt6106 = 6520320;
    public const uint PlntAcqTm6106 = 6520576;
    public const uint InverterDclVolSpt6106 = 6513920;
    /// <summary>
    /// The 6180 block starts here. OperationHealth6180 (2181120) is the lowest value in the whole
    /// class.
    /// </summary>
    public const uint OperationHealth6180 = 2181120;
    public const uint OperationEvtPrio6180 = 4278784;
    /// <summary>
    /// Values run Msg (4278528), Prio (4278784), Dsc (4279040), which is not the Prio, Msg, Dsc
    /// order in which they are declared.
    /// </summary>
    public const uint OperationEvtMsg6180 = 4278528;
    public const uint OperationEvtDsc6180 = 4279040;
    public const uint OperationGriSwStt6180 = 4285440;
    public const uint OperationDrtStt6180 = 4285696;
    /// <summary>
    /// GridGuardCntry6180 is 6757888, while GridGuardCntry6800 is 8855040. Same stem, different
    /// numbers.
    /// </summary>
    public const uint GridGuardCntry6180 = 6757888;
    /// <summary>
    /// The four Dhcp members keep the order DnsSrvIp, GwIp, Ip, SnetMsk at a step of 256 from
    /// 4922880. The Eth 6800 members with the same stems use that order from a different base.
    /// </summary>
    public const uint EthDhcpDnsSrvIp6180 = 4922880;
    public const uint EthDhcpGwIp6180 = 4923136;
    public const uint EthDhcpIp6180 = 4923392;
    public const uint EthDhcpSnetMsk6180 = 4923648;
    public const uint EthWanIp6180 = 4934400;
    public const uint MdmIspIp6180 = 4946432;
    public const uint OperationInvCtlStt6180 = 4272640;
    public const uint OperationPlntCtlStt6180 = 4272896;
    /// <summary>
    /// The three portal status members step by 256 from 5053952. Their 6800 counterparts (11352832,
    /// 11355904, 11360000) are not evenly spaced.
    /// </summary>
    public const uint PortalFncDatUpldStt6180 = 5053952;
    public const uint PortalFncPortalTstStt6180 = 5054208;
    public const uint PortalFncRegistStt6180 = 5054464;
    public const uint DnsSvcStt6180 = 5120000;
    /// <summary>
    /// The Flt series follows the adapter order from 4867584 to 4869376.
    /// </summary>
    public const uint AdptBtRAAAdptFlt6180 = 4867584;
    public const uint AdptBtDAAAdptFlt6180 = 4867840;
    public const uint AdptEthRAAAdptFlt6180 = 4868096;
    public const uint AdptEthDAAAdptFlt6180 = 4868352;
    public const uint AdptSerRAAAdptFlt6180 = 4868608;
    public const uint AdptSerDAAAdptFlt6180 = 4868864;
    public const uint AdptSpdwrRAAAdptFlt6180 = 4869120;
    public const uint AdptSpdwrDAAAdptFlt6180 = 4869376;
    /// <summary>
    /// The Stt series runs from 6959616 to 6961408, and the NetId series below runs from 4872704 to
    /// 4874496, both in adapter order at a step of 256.
    /// </summary>
    public const uint AdptBtRAAAdptStt6180 = 6959616;
    public const uint AdptBtDAAAdptStt6180 = 6959872;
    public const uint AdptEthRAAAdptStt6180 = 6960128;
    public const uint AdptEthDAAAdptStt6180 = 6960384;
    public const uint AdptSerRAAAdptStt6180 = 6960640;
    public const uint AdptSerDAAAdptStt6180 = 6960896;
    public const uint AdptSpdwrRAAAdptStt6180 = 6961152;
    public const uint AdptSpdwrDAAAdptStt6180 = 6961408;
    public const uint AdptBtRAAAdptNetId6180 = 4872704;
    public const uint AdptBtDAAAdptNetId6180 = 4872960;
    public const uint AdptEthRAAAdptNetId6180 = 4873216;
    public const uint AdptEthDAAAdptNetId6180 = 4873472;
    public const uint AdptSerRAAAdptNetId6180 = 4873728;
    public const uint AdptSerDAAAdptNetId6180 = 4873984;
    public const uint AdptSpdwrRAAAdptNetId6180 = 4874240;
    public const uint AdptSpdwrDAAAdptNetId6180 = 4874496;
    /// <summary>
    /// DiagCmpMainCpuLod6184 is the only member with the 6184 suffix.
    /// </summary>
    public const uint DiagCmpMainCpuLod6184 = 5119488;
    public const uint DtTmIsDlSvTm6186 = 4429312;
    public const uint MdulGndModStt6186 = 4545024;
    /// <summary>
    /// The Evt series, from 6974976 to 6976768, keeps the adapter order.
    /// </summary>
    public const uint AdptBtRAAAdptEvt6186 = 6974976;
    public const uint AdptBtDAAAdptEvt6186 = 6975232;
    public const uint AdptEthRAAAdptEvt6186 = 6975488;
    public const uint AdptEthDAAAdptEvt6186 = 6975744;
    public const uint AdptSerRAAAdptEvt6186 = 6976000;
    public const uint AdptSerDAAAdptEvt6186 = 6976256;
    public const uint AdptSpdwrRAAAdptEvt6186 = 6976512;
    public const uint AdptSpdwrDAAAdptEvt6186 = 6976768;
    /// <summary>
    /// The 6800 block starts here. The two kWh Set constants are 256 apart (10892544 and 10892800)
    /// and lie near MeteringTotOpTmhSet6802 and MeteringTotFeedTmhSet6802 (10889728 and 10889984).
    /// </summary>
    public const uint MeteringTotkWhOutSet6800 = 10892544;
    public const uint MeteringTotkWhInSet6800 = 10892800;
    public const uint OperationAckn6800 = 8594176;
    /// <summary>
    /// InverterWLim6800 (8595968) falls numerically between InverterWMaxTm6802 (8595712) and
    /// InverterWMax6802 (8596224), inside the 6802 inverter-limit run.
    /// </summary>
    public const uint InverterWLim6800 = 8595968;
    public const uint OperationCtrlType6800 = 8602624;
    public const uint OperationOpMod6800 = 8592896;
    /// <summary>
    /// Location, MainModel, Model and AvalGrpUsr run 8527360 to 8528128 at a step of 256.
    /// NameplateSerNum6800 (10624512) lies far outside this range.
    /// </summary>
    public const uint NameplateLocation6800 = 8527360;
    public const uint NameplateMainModel6800 = 8527616;
    public const uint NameplateModel6800 = 8527872;
    public const uint NameplateVendor6800 = 8530688;
    /// <summary>
    /// NameplatePkgRev6800 (8532992) is 256 above NameplateComRev6802 (8532736), declared much
    /// later.
    /// </summary>
    public const uint NameplateSerNum6800 = 10624512;
    public const uint NameplatePkgRev6800 = 8532992;
    public const uint NameplateAvalGrpUsr6800 = 8528128;
    public const uint EnvTmpValMaxSet6800 = 9379328;
    public const uint MdulTmpValMaxSet6800 = 9379584;
    public const uint CardStt6800 = 9182720;
    public const uint CardFunc6800 = 9183232;
    public const uint AcsPwdUsr6800 = 8658432;
    /// <summary>
    /// The six country-setting constants step by 256 from DtFmt (8615680) to TmFmt (8616960), in
    /// declaration order.
    /// </summary>
    public const uint CntrySettingsDtFmt6800 = 8615680;
    public const uint CntrySettingsLang6800 = 8615936;
    public const uint CntrySettingsLenUnt6800 = 8616192;
    public const uint CntrySettingsNumFmt6800 = 8616448;
    public const uint CntrySettingsTmpUnt6800 = 8616704;
    public const uint CntrySettingsTmFmt6800 = 8616960;
    /// <summary>
    /// The time constants form small adjacent pairs. TmSynIsOn and TmSyn are 9257984 and 9258240,
    /// and DtTmPlntTmOfs6804 (10690048) is 256 below DtTmPlntTmSet6800 (10690304).
    /// </summary>
    public const uint DtTmDlSvIsOn6800 = 8620800;
    public const uint DtTmTmSynIsOn6800 = 9257984;
    public const uint DtTmTmSyn6800 = 9258240;
    public const uint DtTmTmZn6800 = 8621312;
    public const uint DtTmPlntTmSet6800 = 10690304;
    public const uint UpdIsOn6800 = 8623360;
    public const uint UpdTm6800 = 8623616;
    public const uint DevUpdIsOn6800 = 9051648;
    /// <summary>
    /// DhcpIsOn, DnsSrvIp, GwIp, Ip and SnetMsk step by 256 from 11214336.
    /// </summary>
    public const uint EthDhcpIsOn6800 = 11214336;
    public const uint EthDnsSrvIp6800 = 11214592;
    public const uint EthGwIp6800 = 11214848;
    public const uint EthIp6800 = 11215104;
    public const uint EthSnetMsk6800 = 11215360;
    public const uint EthNatPort6800 = 11222016;
    /// <summary>
    /// The proxy constants IsOn, Port and Srv are 256 apart from 9117184. Login and Pwd are a
    /// separate adjacent pair at 11224832 and 11225088.
    /// </summary>
    public const uint EthProxyIsOn6800 = 9117184;
    public const uint EthProxyLogin6800 = 11224832;
    public const uint EthProxyPort6800 = 9117440;
    public const uint EthProxyPwd6800 = 11225088;
    public const uint EthProxySrv6800 = 9117696;
    public const uint WebSvcPort6800 = 11345408;
    public const uint HTTPPort6800 = 11228928;
    public const uint MdmConnTst6800 = 9134080;
    /// <summary>
    /// The modem run continues past Pin (11232256) into MdmGprsAlwsOn6802 (11232512), so the next
    /// value is taken even though that member carries a different suffix.
    /// </summary>
    public const uint MdmGprsApn6800 = 11231488;
    public const uint MdmIspPhone6800 = 11231744;
    public const uint MdmIspPwd6800 = 11232000;
    public const uint MdmPin6800 = 11232256;
    public const uint MdmSigTst6800 = 9134336;
    public const uint PortalFncDatUpld6800 = 11352832;
    public const uint PortalFncPortalTst6800 = 11355904;
    public const uint PortalFncRegist6800 = 11360000;
    /// <summary>
    /// The four user-setting members step by 256 from 9248256. The three basic-setting members
    /// below do the same from 9265152.
    /// </summary>
    public const uint PortalUsrSettingsNam6800 = 9248256;
    public const uint PortalUsrSettingsEmail6800 = 9248512;
    public const uint PortalUsrSettingsPlntNam6800 = 9248768;
    public const uint PortalUsrSettingsPlntId6800 = 9249024;
    public const uint PortalBscSettingsPortalAct6800 = 9265152;
    public const uint PortalBscSettingsUpldIntv6800 = 9265408;
    public const uint PortalBscSettingsSrv6800 = 9265664;
    public const uint DnsSvcIsOn6800 = 9313792;
    public const uint DnsSvcPwd6800 = 9314048;
    /// <summary>
    /// IsOn, ConnTst, Port and Srv step by 256 from 9323520. FTPPushRemStoLcn6800, declared later,
    /// continues at 9324544. Login and Pwd form their own pair at 11410944 and 11411200.
    /// </summary>
    public const uint FTPPushIsOn6800 = 9323520;
    public const uint FTPPushConnTst6800 = 9323776;
    public const uint FTPPushLogin6800 = 11410944;
    public const uint FTPPushPort6800 = 9324032;
    public const uint FTPPushPwd6800 = 11411200;
    public const uint FTPPushSrv6800 = 9324288;
    public const uint FTPSrvIsOn6800 = 9330688;
    public const uint FTPSrvDatStoEna6800 = 9330944;
    /// <summary>
    /// The three interface-hardware members step by 256 from 8618240.
    /// </summary>
    public const uint ItfItf1Hw6800 = 8618240;
    public const uint ItfItf2Hw6800 = 8618496;
    public const uint ItfItf3Hw6800 = 8618752;
    public const uint EthDhcpNam6800 = 9126912;
    public const uint SysDevSig6800 = 8619776;
    /// <summary>
    /// Main's SwRev and SwUpdRev carry 6800, and its HwRev and Rev carry 6802. The four values are
    /// still consecutive: 9511168, 9511424, 9511680, 9511936.
    /// </summary>
    public const uint NameplateCmpMainSwRev6800 = 9511168;
    public const uint NameplateCmpMainSwUpdRev6800 = 9511936;
    public const uint NameplateSubPlntNam6800 = 10634752;
    public const uint GridGuardCntry6800 = 8855040;
    public const uint ExpDatExpNoTag6800 = 9192448;
    public const uint ExpEvtExpNoTag6800 = 9192704;
    public const uint UpdAvalChkIstl6800 = 8623872;
    public const uint FTPPushRemStoLcn6800 = 9324544;
    public const uint NameplateCmpMainHwRev6802 = 9511424;
    public const uint NameplateCmpMainRev6802 = 9511680;
    /// <summary>
    /// Every component has six members. SwRev, HwRev, Rev and SwUpdRev sit at base, +256, +512 and
    /// +768. The bases rise by 2048 from Main (9511168) to ProtConv (9531648). SerNum starts at
    /// 11608320 and also rises by 2048 per component, with SusyId always 256 above SerNum. For
    /// example, Com's base is 9511168 + 2048 = 9513216 and its SusyId is 11610368 + 256 = 11610624.
    /// </summary>
    public const uint NameplateCmpMainSerNum6802 = 11608320;
    public const uint NameplateCmpMainSusyId6802 = 11608576;
    public const uint NameplateCmpComSwRev6802 = 9513216;
    public const uint NameplateCmpComHwRev6802 = 9513472;
    public const uint NameplateCmpComRev6802 = 9513728;
    public const uint NameplateCmpComSwUpdRev6802 = 9513984;
    public const uint NameplateCmpComSerNum6802 = 11610368;
    public const uint NameplateCmpComSusyId6802 = 11610624;
    public const uint NameplateCmpFltASwSwRev6802 = 9515264;
    public const uint NameplateCmpFltASwHwRev6802 = 9515520;
    public const uint NameplateCmpFltASwRev6802 = 9515776;
    public const uint NameplateCmpFltASwSwUpdRev6802 = 9516032;
    public const uint NameplateCmpFltASwSerNum6802 = 11612416;
    public const uint NameplateCmpFltASwSusyId6802 = 11612672;
    public const uint NameplateCmpDispSwRev6802 = 9517312;
    public const uint NameplateCmpDispHwRev6802 = 9517568;
    public const uint NameplateCmpDispRev6802 = 9517824;
    public const uint NameplateCmpDispSwUpdRev6802 = 9518080;
    public const uint NameplateCmpDispSerNum6802 = 11614464;
    public const uint NameplateCmpDispSusyId6802 = 11614720;
    public const uint NameplateCmpSigProcSwRev6802 = 9519360;
    public const uint NameplateCmpSigProcHwRev6802 = 9519616;
    public const uint NameplateCmpSigProcRev6802 = 9519872;
    public const uint NameplateCmpSigProcSwUpdRev6802 = 9520128;
    public const uint NameplateCmpSigProcSerNum6802 = 11616512;
    public const uint NameplateCmpSigProcSusyId6802 = 11616768;
    public const uint NameplateCmpRS485SwRev6802 = 9521408;
    public const uint NameplateCmpRS485HwRev6802 = 9521664;
    public const uint NameplateCmpRS485Rev6802 = 9521920;
    public const uint NameplateCmpRS485SwUpdRev6802 = 9522176;
    public const uint NameplateCmpRS485SerNum6802 = 11618560;
    public const uint NameplateCmpRS485SusyId6802 = 11618816;
    public const uint NameplateCmpSpdwrSwRev6802 = 9523456;
    public const uint NameplateCmpSpdwrHwRev6802 = 9523712;
    public const uint NameplateCmpSpdwrRev6802 = 9523968;
    public const uint NameplateCmpSpdwrSwUpdRev6802 = 9524224;
    public const uint NameplateCmpSpdwrSerNum6802 = 11620608;
    public const uint NameplateCmpSpdwrSusyId6802 = 11620864;
    public const uint NameplateCmpBtSwRev6802 = 9525504;
    public const uint NameplateCmpBtHwRev6802 = 9525760;
    public const uint NameplateCmpBtRev6802 = 9526016;
    public const uint NameplateCmpBtSwUpdRev6802 = 9526272;
    public const uint NameplateCmpBtSerNum6802 = 11622656;
    public const uint NameplateCmpBtSusyId6802 = 11622912;
    public const uint NameplateCmpOSSwRev6802 = 9527552;
    public const uint NameplateCmpOSHwRev6802 = 9527808;
    public const uint NameplateCmpOSRev6802 = 9528064;
    public const uint NameplateCmpOSSwUpdRev6802 = 9528320;
    public const uint NameplateCmpOSSerNum6802 = 11624704;
    public const uint NameplateCmpOSSusyId6802 = 11624960;
    public const uint NameplateCmpPvProSwRev6802 = 9529600;
    public const uint NameplateCmpPvProHwRev6802 = 9529856;
    public const uint NameplateCmpPvProRev6802 = 9530112;
    public const uint NameplateCmpPvProSwUpdRev6802 = 9530368;
    public const uint NameplateCmpPvProSerNum6802 = 11626752;
    public const uint NameplateCmpPvProSusyId6802 = 11627008;
    public const uint NameplateCmpProtConvSwRev6802 = 9531648;
    public const uint NameplateCmpProtConvHwRev6802 = 9531904;
    public const uint NameplateCmpProtConvRev6802 = 9532160;
    public const uint NameplateCmpProtConvSwUpdRev6802 = 9532416;
    public const uint NameplateCmpProtConvSerNum6802 = 11628800;
    public const uint NameplateCmpProtConvSusyId6802 = 11629056;
    /// <summary>
    /// The Set counters are unrelated in value to the counters of the same stem in the 6400 block:
    /// GriSwCntSet is 8791040, GriSwCnt6402 is 6713088.
    /// </summary>
    public const uint OperationGriSwCntSet6802 = 8791040;
    public const uint MeteringTotOpTmhSet6802 = 10889728;
    public const uint MeteringTotFeedTmhSet6802 = 10889984;
    public const uint CoolsysFanCab1TotTmhSet6802 = 8606464;
    public const uint CoolsysFanCab2TotTmhSet6802 = 8606720;
    public const uint CoolsysFanHsTotTmhSet6802 = 8606976;
    public const uint CoolsysFanTrf1TotTmhSet6802 = 8607232;
    public const uint CoolsysFanTrf2TotTmhSet6802 = 8607488;
    public const uint OperationValRsIstl6802 = 8604928;
    public const uint CoolsysAux1TmpLim6802 = 8607744;
    public const uint CoolsysAux2TmpLim6802 = 8608256;
    /// <summary>
    /// Across suffixes, the inverter-limit values run WMod, WMaxTm, WLim, WMax, VArMax, VArLim,
    /// VAMax, VALim, PFAbsMin at a step of 256 from 8595456, which is not the declaration order.
    /// </summary>
    public const uint InverterWMax6802 = 8596224;
    public const uint InverterWMaxTm6802 = 8595712;
    public const uint InverterWMod6802 = 8595456;
    public const uint InverterOutPhs6802 = 8789504;
    public const uint InverterOffGriHzdStr6802 = 8798208;
    public const uint InverterOffGriHzdLim6802 = 8798464;
    /// <summary>
    /// Each limit with a Tmms partner has that partner 256 above it. For example, AMaxOfs is
    /// 8885248 and AMaxOfsTmms is 8885504, and AidAngFact follows at 8885760.
    /// </summary>
    public const uint GridGuardCntryAMaxOfs6802 = 8885248;
    public const uint GridGuardCntryAMaxOfsTmms6802 = 8885504;
    /// <summary>
    /// GriFltTms, GriFltReConTms, GriFltMonTms and GriStrTms step by 256 from 8860928.
    /// </summary>
    public const uint GridGuardCntryGriFltTms6802 = 8860928;
    public const uint GridGuardCntryGriFltReConTms6802 = 8861184;
    public const uint GridGuardCntryGriFltMonTms6802 = 8861440;
    public const uint GridGuardCntryGriStrTms6802 = 8861696;
    public const uint GridGuardCntryAidAngFact6802 = 8885760;
    /// <summary>
    /// The frequency limits alternate value and Tmms from Max (8880128) to MinTmms (8882944). They
    /// continue with ChgMax, ChgMaxTmms, ReconMin and ReconMax up to 8883968. HzRtg, declared
    /// later, is 8879872, just below Max.
    /// </summary>
    public const uint GridGuardCntryFrqCtlMax6802 = 8880128;
    public const uint GridGuardCntryFrqCtlMaxTmms6802 = 8880384;
    public const uint GridGuardCntryFrqCtlhhLim6802 = 8880640;
    public const uint GridGuardCntryFrqCtlhhLimTmms6802 = 8880896;
    public const uint GridGuardCntryFrqCtlhLim6802 = 8881152;
    public const uint GridGuardCntryFrqCtlhLimTmms6802 = 8881408;
    public const uint GridGuardCntryFrqCtllLim6802 = 8881664;
    public const uint GridGuardCntryFrqCtllLimTmms6802 = 8881920;
    public const uint GridGuardCntryFrqCtlllLim6802 = 8882176;
    public const uint GridGuardCntryFrqCtlllLimTmms6802 = 8882432;
    public const uint GridGuardCntryFrqCtlMin6802 = 8882688;
    public const uint GridGuardCntryFrqCtlMinTmms6802 = 8882944;
    /// <summary>
    /// The voltage limits have the same alternating shape from Max (8867328) to MinTmms (8870144).
    /// VRtg, declared further down, is 8867072, directly below Max.
    /// </summary>
    public const uint GridGuardCntryVolCtlMax6802 = 8867328;
    public const uint GridGuardCntryVolCtlMaxTmms6802 = 8867584;
    public const uint GridGuardCntryVolCtlhhLim6802 = 8867840;
    public const uint GridGuardCntryVolCtlhhLimTmms6802 = 8868096;
    public const uint GridGuardCntryVolCtlhLim6802 = 8868352;
    public const uint GridGuardCntryVolCtlhLimTmms6802 = 8868608;
    public const uint GridGuardCntryVolCtllLim6802 = 8868864;
    public const uint GridGuardCntryVolCtllLimTmms6802 = 8869120;
    public const uint GridGuardCntryVolCtlllLim6802 = 8869376;
    public const uint GridGuardCntryVolCtlllLimTmms6802 = 8869632;
    public const uint GridGuardCntryVolCtlMin6802 = 8869888;
    public const uint GridGuardCntryVolCtlMinTmms6802 = 8870144;
    /// <summary>
    /// By value the order is Rpro (8877568), Recon (8877824), ReconMin (8878080), ReconMax
    /// (8878336). Recon is declared last.
    /// </summary>
    public const uint GridGuardCntryVolCtlRpro6802 = 8877568;
    public const uint GridGuardCntryVolCtlReconMin6802 = 8878080;
    public const uint GridGuardCntryVolCtlReconMax6802 = 8878336;
    public const uint GridGuardCntryVolCtlRecon6802 = 8877824;
    public const uint BtBtPwr6802 = 9058560;
    /// <summary>
    /// GridGuardCntrySet6802 is 256 above GridGuardCntry6800. LeakRisMin (8858112) is 256 below
    /// PEOpnMon (8858368), though declared after it.
    /// </summary>
    public const uint GridGuardCntrySet6802 = 8855296;
    public const uint GridGuardCntryPEOpnMon6802 = 8858368;
    public const uint GridGuardCntryLeakRisMin6802 = 8858112;
    public const uint GridGuardCntryVRtg6802 = 8867072;
    public const uint CoolsysAux1TmpValMaxSet6802 = 8608000;
    public const uint CoolsysAux2TmpValMaxSet6802 = 8608512;
    public const uint OperationLodFnc6802 = 8614656;
    public const uint NameplateAvalGrpIstl6802 = 8528384;
    public const uint AcsPwdIstl6802 = 8658688;
    public const uint NameplateComRev6802 = 8532736;
    public const uint MdmGprsAlwsOn6802 = 11232512;
    public const uint CoolsysFanTst6802 = 8603648;
    public const uint InverterStopTms6802 = 8598272;
    public const uint OperationPvProValRsIstl6802 = 8745728;
    public const uint OperationPvProOpMod6802 = 8745984;
    public const uint InverterVArMax6802 = 8596480;
    public const uint InverterVArLim6802 = 8596736;
    public const uint InverterVAMax6802 = 8596992;
    public const uint InverterVALim6802 = 8597248;
    public const uint InverterPFAbsMin6802 = 8597504;
    /// <summary>
    /// The VArModCfg and WModCfg constants come in small runs of 256-step values. The 6a02 members
    /// at the end of the class (9581824, 9582080, 9582848, 9586944, 9587200) fill gaps between
    /// these runs.
    /// </summary>
    public const uint InverterVArModCfgVArMod6802 = 9578752;
    public const uint InverterVArModCfgVArCnstCfgVAr6802 = 9579008;
    public const uint InverterVArModCfgVArCnstCfgVArNom6802 = 9579264;
    public const uint InverterVArModCfgPFCnstCfgPF6802 = 9580800;
    public const uint InverterVArModCfgPFCnstCfgPFExt6802 = 9581056;
    public const uint InverterWModCfgWMod6802 = 9584896;
    public const uint InverterWModCfgWCnstCfgW6802 = 9585152;
    public const uint InverterWModCfgWCnstCfgWNom6802 = 9585408;
    /// <summary>
    /// The five HzMod settings step by 256 from 9591040, in declaration order.
    /// </summary>
    public const uint InverterWCtlHzModCfgWCtlHzMod6802 = 9591040;
    public const uint InverterWCtlHzModCfgWCtlHzCfgHzStr6802 = 9591296;
    public const uint InverterWCtlHzModCfgWCtlHzCfgWGra6802 = 9591552;
    public const uint InverterWCtlHzModCfgWCtlHzCfgHzStop6802 = 9591808;
    public const uint InverterWCtlHzModCfgWCtlHzCfgHystEna6802 = 9592064;
    /// <summary>
    /// By value the order is WGra (9575936), WGraEna, WGraRecon, WGraReconEna, then
    /// InverterVArGra6802 (9576960). The declarations list Recon first.
    /// </summary>
    public const uint InverterWGraRecon6802 = 9576448;
    public const uint InverterWGraReconEna6802 = 9576704;
    public const uint InverterWGra6802 = 9575936;
    public const uint InverterWGraEna6802 = 9576192;
    public const uint GridGuardCntryAidPhAngMax6802 = 8886016;
    public const uint GridGuardCntryAidPhAngMaxTmms6802 = 8886272;
    public const uint GridGuardCntryFrqCtlChgMax6802 = 8883200;
    public const uint GridGuardCntryFrqCtlChgMaxTmms6802 = 8883456;
    public const uint GridGuardCntryFrqCtlReconMin6802 = 8883712;
    public const uint GridGuardCntryFrqCtlReconMax6802 = 8883968;
    public const uint GridGuardCntryHzRtg6802 = 8879872;
    /// <summary>
    /// AmpMax, AmpMaxTmms and Mdt step by 256 from 8890880. CntryMdulGndModReq6802 continues at
    /// 8891648 despite its shorter prefix.
    /// </summary>
    public const uint GridGuardCntryMdulGndAmpMax6802 = 8890880;
    public const uint GridGuardCntryMdulGndAmpMaxTmms6802 = 8891136;
    public const uint GridGuardCntryMdulGndMdt6802 = 8891392;
    public const uint CntryMdulGndModReq6802 = 8891648;
    /// <summary>
    /// MPPShdwIsOn (8739840) and MPPShdwCycTms (8740096) are followed in value by
    /// DcCfgMPPShdwWMaxMpp6322 (8740352), which carries a different suffix.
    /// </summary>
    public const uint DcCfgMPPShdwCycTms6802 = 8740096;
    public const uint DcCfgMPPShdwIsOn6802 = 8739840;
    /// <summary>
    /// The five voltage-controlled VAr settings step by 256 from 9593600, as do the six PF-by-power
    /// settings from 9596160 below.
    /// </summary>
    public const uint InverterVArModCfgVArCtlVolCfgVolRef6802 = 9593600;
    public const uint InverterVArModCfgVArCtlVolCfgVArMaxNom6802 = 9593856;
    public const uint InverterVArModCfgVArCtlVolCfgHystVol6802 = 9594112;
    public const uint InverterVArModCfgVArCtlVolCfgVArGraNom6802 = 9594368;
    public const uint InverterVArModCfgVArCtlVolCfgVArTms6802 = 9594624;
    public const uint InverterVArModCfgPFCtlWCfgWNomStr6802 = 9596160;
    public const uint InverterVArModCfgPFCtlWCfgPFStr6802 = 9596416;
    public const uint InverterVArModCfgPFCtlWCfgPFExtStr6802 = 9596672;
    public const uint InverterVArModCfgPFCtlWCfgWNomStop6802 = 9596928;
    public const uint InverterVArModCfgPFCtlWCfgPFStop6802 = 9597184;
    public const uint InverterVArModCfgPFCtlWCfgPFExtStop6802 = 9597440;
    public const uint InverterVArGra6802 = 9576960;
    /// <summary>
    /// The six FRT settings step by 256 from 9598976 to 9600256. InverterPlntCtlRsTms6802 (9601536)
    /// is declared between them but lies outside that run.
    /// </summary>
    public const uint InverterFRTAcVolOfs6802 = 9598976;
    public const uint InverterFRTPwrCirInopVol6802 = 9599232;
    public const uint InverterFRTPwrCirInopTms6802 = 9599488;
    public const uint InverterFRTArGraMod6802 = 9599744;
    public const uint InverterFRTArGraNom6802 = 9600000;
    public const uint InverterPlntCtlRsTms6802 = 9601536;
    public const uint InverterFRTHystVol6802 = 9600256;
    /// <summary>
    /// Limits and ValMaxSet members interleave by value from 8609024. For example, InverterTmpLim
    /// (8610816) sits 256 below InverterTmpValMaxSet (8611072), and BstConvTmpLim (8611840) is just
    /// below the two BstConv Set members.
    /// </summary>
    public const uint CoolsysPcbTmpLim6804 = 8611328;
    public const uint CoolsysInverterTmpLim6804 = 8610816;
    public const uint CoolsysBstConvTmpLim6804 = 8611840;
    public const uint CoolsysCabTmpValMaxSet6804 = 8609024;
    public const uint CoolsysHs1TmpValMaxSet6804 = 8609536;
    public const uint CoolsysHs2TmpValMaxSet6804 = 8610048;
    public const uint CoolsysTrTmpValMaxSet6804 = 8610560;
    public const uint CoolsysInverterTmpValMaxSet6804 = 8611072;
    public const uint CoolsysPcbTmpValMaxSet6804 = 8611584;
    public const uint OperationValRsSvc6804 = 8605184;
    public const uint NameplateAvalGrpSvc6804 = 8528640;
    public const uint SysSwRevStt6804 = 8461824;
    public const uint AcsPwdSvc6804 = 8658944;
    public const uint CardDatLog6804 = 9182976;
    public const uint DtTmPlntTmOfs6804 = 10690048;
    public const uint CoolsysBstConv1TmpValMaxSet6804 = 8612096;
    public const uint CoolsysBstConv2TmpValMaxSet6804 = 8612352;
    /// <summary>
    /// The calibration pair ClbAcVol and ClbAcVolStt is 256 apart (8604160 and 8604416), just below
    /// OperationValRsIstl6802 (8604928).
    /// </summary>
    public const uint OperationClbAcVol6804 = 8604160;
    public const uint OperationClbAcVolStt6804 = 8604416;
    public const uint SysLogActStopDt6804 = 9335040;
    public const uint DiagCmpMainCpuMon6804 = 9336320;
    public const uint OperationProdTst6806 = 8603904;
    public const uint NameplateAvalGrpDvlp6806 = 8528896;
    public const uint AcsPwdDvlp6806 = 8659200;
    public const uint AcsInstCode6806 = 8670464;
    /// <summary>
    /// The Cmd, ConnNd and NdLst series each keep the adapter order at a step of 256. They start at
    /// 11148800, 11153920 and 11159040.
    /// </summary>
    public const uint AdptBtRAAAdptCmd6806 = 11148800;
    public const uint AdptBtDAAAdptCmd6806 = 11149056;
    public const uint AdptEthRAAAdptCmd6806 = 11149312;
    public const uint AdptEthDAAAdptCmd6806 = 11149568;
    public const uint AdptSerRAAAdptCmd6806 = 11149824;
    public const uint AdptSerDAAAdptCmd6806 = 11150080;
    public const uint AdptSpdwrRAAAdptCmd6806 = 11150336;
    public const uint AdptSpdwrDAAAdptCmd6806 = 11150592;
    public const uint AdptBtRAAAdptConnNd6806 = 11153920;
    public const uint AdptBtDAAAdptConnNd6806 = 11154176;
    public const uint AdptEthRAAAdptConnNd6806 = 11154432;
    public const uint AdptEthDAAAdptConnNd6806 = 11154688;
    public const uint AdptSerRAAAdptConnNd6806 = 11154944;
    public const uint AdptSerDAAAdptConnNd6806 = 11155200;
    public const uint AdptSpdwrRAAAdptConnNd6806 = 11155456;
    public const uint AdptSpdwrDAAAdptConnNd6806 = 11155712;
    public const uint AdptBtRAAAdptNdLst6806 = 11159040;
    public const uint AdptBtDAAAdptNdLst6806 = 11159296;
    public const uint AdptEthRAAAdptNdLst6806 = 11159552;
    public const uint AdptEthDAAAdptNdLst6806 = 11159808;
    public const uint AdptSerRAAAdptNdLst6806 = 11160064;
    public const uint AdptSerDAAAdptNdLst6806 = 11160320;
    public const uint AdptSpdwrRAAAdptNdLst6806 = 11160576;
    public const uint AdptSpdwrDAAAdptNdLst6806 = 11160832;
    public const uint UpdSwPkgLcn6806 = 10702848;
    /// <summary>
    /// Unlike the adapter series, where RAA precedes DAA, here DAA has the lower value (9068544)
    /// and RAA follows at 9068800.
    /// </summary>
    public const uint PlntDAAID6806 = 9068544;
    public const uint PlntRAAID6806 = 9068800;

    /// <summary>
    /// DcMsAmp, DcMsVol and DcMsWatt under 6300 equal their 6380 twins further down (4530432,
    /// 4529920, 2432512). DcMsVolMax6304 (4530176) falls between Vol and Amp.
    /// </summary>
    public const uint DcMsAmp6300 = 4530432;
    public const uint DcMsVol6300 = 4529920;
    public const uint DcMsWatt6300 = 2432512;
    /// <summary>
    /// The Nom members mirror the measured ones' spacing: Vol 4548352 and Amp 4548608 are 256
    /// apart, while Watt (2450944) lies far below.
    /// </summary>
    public const uint DcMsAmpNom6300 = 4548608;
    public const uint DcMsVolNom6300 = 4548352;
    public const uint DcMsWattNom6300 = 2450944;
    public const uint DcMsVolMax6304 = 4530176;
    /// <summary>
    /// The 6310 and 6314 members run Watt, Vol, VolMax, Amp at a step of 256 from 6626816. Vol and
    /// Amp equal DcMsVol6200 and DcMsAmp6200.
    /// </summary>
    public const uint DcMsAmp6310 = 6627584;
    public const uint DcMsVol6310 = 6627072;
    public const uint DcMsWatt6310 = 6626816;
    public const uint DcMsVolMax6314 = 6627328;
    /// <summary>
    /// StrVol (8723968) is 256 below StrTms (8724224). DcCfgVolLim6326, the only 6326 member, is
    /// 8729856.
    /// </summary>
    public const uint DcCfgStrTms6322 = 8724224;
    public const uint DcCfgStrVol6322 = 8723968;
    public const uint DcCfgConstVolCtlVset6322 = 8736000;
    public const uint DcCfgMPPShdwWMaxMpp6322 = 8740352;
    public const uint DcCfgVolLim6326 = 8729856;
    public const uint DcMsAmp6380 = 4530432;
    public const uint DcMsVol6380 = 4529920;
    public const uint DcMsWatt6380 = 2432512;
    /// <summary>
    /// DcMsVolSpt6386 and DcMsDrtStt6386 are 256 apart (6657280 and 6657536).
    /// </summary>
    public const uint DcMsVolSpt6386 = 6657280;
    public const uint DcMsDrtStt6386 = 6657536;
    /// <summary>
    /// In the 6600 environment block, only EnvExInsol matches the 6100 and 6200 values. The
    /// module-temperature pair matches 6100. EnvHorWSpd6600 (7305728) differs from the shared
    /// 3111424.
    /// </summary>
    public const uint EnvTotInsol6600 = 5196544;
    public const uint EnvDirInsol6600 = 7293952;
    public const uint EnvDifInsol6600 = 7294208;
    public const uint EnvExInsol6600 = 5197312;
    public const uint MdulTmpValMax6600 = 7282944;
    public const uint MdulTmpVal6600 = 3088384;
    public const uint EnvHorWSpd6600 = 7305728;

    /// <summary>
    /// The 6a02 members sit in gaps of the 6802 inverter-mode runs. For example, WCtlComCfgW
    /// (9586944) and WCtlComCfgWNom (9587200) are 256 apart, after WCnstCfgWNom6802 (9585408).
    /// </summary>
    public const uint InverterVArModCfgVArCtlComCfgVArNom6a02 = 9582848;
    public const uint InverterWModCfgWCtlComCfgW6a02 = 9586944;
    public const uint InverterWModCfgWCtlComCfgWNom6a02 = 9587200;
    public const uint InverterVArModCfgPFCtlComCfgPF6a02 = 9581824;
    public const uint InverterVArModCfgPFCtlComCfgPFExt6a02 = 9582080;
  }
}
