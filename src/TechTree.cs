/*
 * Builds and holds the research tree for one player: a private constructor creates every
 * Technology entry, and the static Create factory hands out one shared tree for the local player
 * plus one tree per remote player slot. While the constructor runs, the static current points at
 * the tree being built, and RegisterTechnology files each entry into current's list, fixed
 * 256-slot array and id dictionary. The constructor then sizes the achieved-state BitField from
 * the highest registered id. Achievement bits are written through SetTechState, which raises a
 * static event, and RestoreTechStates reapplies a saved BitField. Tier gating, per-level research
 * costs and a full refund-and-reset all derive from the count of achieved technologies.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TechTree
{
	/// <summary>
	/// Technologies needed per tier step: tier t needs (t - 1) * 6 achieved technologies, so tier 1
	/// needs 0, tier 2 needs 6 and tier 3 needs 12.
	/// </summary>
	public const int TierUnlockAmount = 6;

	/// <summary>
	/// Signature of the achievement callback; the tree argument tells a subscriber which player's
	/// tree changed, since one static event serves every tree.
	/// </summary>
	public delegate void OnAchieveNewTechnologyCB(TechTree tree, Technology tech);
	/// <summary>
	/// Static, so it is shared by all trees. SetTechState raises it only when a state is set to
	/// true. DestroyAll drops every subscriber at once.
	/// </summary>
	static public event OnAchieveNewTechnologyCB OnAchieveNewTechnology;

	/// <summary>
	/// Tree for this machine's player, created at most once by Create and cleared by DestroyAll.
	/// </summary>
	private static TechTree localTechTree = null;
	/// <summary>
	/// Trees indexed by NetPlayer.id. Create allocates four slots on first use, so a player id must
	/// be 0 to 3. The local player's slot holds the same object as localTechTree.
	/// </summary>
	private static TechTree[] playerTechTrees = null;
	/// <summary>
	/// Null until Create has run and again after DestroyAll.
	/// </summary>
	static public TechTree local { get { return localTechTree; } }
	/// <summary>
	/// On a network client this is the host player's tree taken from the slot table, which is null
	/// if Create was never called for the host player. Everywhere else it falls back to the local
	/// tree.
	/// </summary>
	static public TechTree host
	{
		get // host is authority of game state. MP clients use host's tech tree data.
		{
			if(MonoSingletonMultiScene<NetworkManager>.instance.isClient) {
				return GetPlayerTechTree(MonoSingletonMultiScene<NetworkManager>.instance.client.hostPlayer);
			}
			else
			{
				return localTechTree;
			}
		}
	} 
	/// <summary>
	/// Set only inside the constructor body and cleared at its end. RegisterTechnology writes
	/// through this field rather than through this, so it dereferences null if called at any other
	/// time.
	/// </summary>
	static public TechTree current = null;

	/// <summary>
	/// Seed given to the constructor; exposed by the seed property and also pushed into Unity's
	/// global random generator.
	/// </summary>
	private int treeSeed;
	/// <summary>
	/// Highest technology id passed to RegisterTechnology on this object. It starts at 0 and
	/// determines the size of techStateArray.
	/// </summary>
	private int maxTechID;

	/// <summary>
	/// Achieved flags, one bit per technology, addressed by Technology.arrayIndex rather than by
	/// id.
	/// </summary>
	private BitField techStateArray;

	/// <summary>
	/// Every registered technology in registration order, including entries whose slot or id was
	/// already taken. The level counters and name lookup scan this list.
	/// </summary>
	internal List<Technology> techList;
	/// <summary>
	/// Fixed 256 slots addressed by arrayIndex; the first registration for a slot wins and later
	/// ones are only logged.
	/// </summary>
	internal Technology[] techArray;
	/// <summary>
	/// Lookup by technology id, used by AnyPlayerAchieved through getTechByID; a duplicate id keeps
	/// its first entry.
	/// </summary>
	internal Dictionary<int, Technology> technologyIDdict;
	
	/// <summary>
	/// Named handles to individual technologies, each filled in by the constructor, so game code
	/// can test a specific technology on a given tree without a lookup.
	/// </summary>
	public Technology superAcidFluids;
	public Technology quasiEmpiricism;
	public Technology advMedicalization;
	public Technology artificialPhotosynthesis;
	public Technology advSyntheticBiology;
	public Technology reflectiteAlloys;
	public Technology rapidProteinStrAlign;
	public Technology enhancedSmartDrgs;
	public Technology evoGameTheory;
	public Technology empiAstro;
	public Technology cultBehavModel;
	public Technology dnaSynth;
	public Technology rnaSynth;
	public Technology neuroCognRepair;
	public Technology panGalBioResearch;
	public Technology tissueReconBeam;
	public Technology impGenomAss;
	public Technology nanoMat;
	public Technology socPhy;
	public Technology neutBioScan;
	public Technology magMonopoly;
	public Technology ekyprUniv;
	public Technology dbraneBendReactors;
	public Technology dynaMolModeling;
	public Technology impPsychoProf;
	public Technology bioRepairNanoBots;
	public Technology impQuantCoher;
	public Technology hyperAdaptiveCrimeware;
	public Technology battleSymphReload;
	public Technology polyoxideJackets;
	public Technology ttxCoating;
	public Technology impulseReftSMA;
	public Technology metabWasteRel;
	public Technology advSideReact;
	public Technology ambidextro;
	public Technology rapidAdaptOx;
	public Technology extenDissReact;
	public Technology resilienOptLatt;
	public Technology revoluProjProp;
	public Technology chemContSCG;
	public Technology cataluzFM;
	public Technology prefrontCortStim;
	public Technology seleOxidInhib;
	public Technology highEneMolRe;
	public Technology oxidStreRel;
	public Technology longRangCataTun;
	public Technology radicDelayedDtonat;
	public Technology hyperexpTherm;
	public Technology miniatexplomat;
	public Technology chemEnhNumbSong;
	public Technology bioenhElastFab;
	public Technology thermoImpGrenades;
	public Technology imprEnamelCoatingforDrones;
	public Technology acidophRoboaracs;
	public Technology weaponHighlighter;
	public Technology advCombatMentalTraining;
	public Technology militarySalutoGen;
	public Technology instictAiming;
	public Technology tactiMoralDiag;
	public Technology sciTechSoc;
	public Technology holonimationBehavDistr;
	public Technology blameProjTechs;
	public Technology parahistoricEval;
	public Technology intergalTradNegos;
	public Technology enhanSelfCon;
	public Technology galTradOrg;
	public Technology psychoSocPhyRep;
	public Technology mandDisDrill;
	public Technology adaptMindBodHard;
	public Technology penetratingTraBa;
	public Technology illusionIndNeuAda;
	public Technology psychopatternRepla;
	public Technology novelConseptuFrame;
	public Technology galaIteAr;
	public Technology unwaverSelfImg;
	public Technology advHolocryGrating;
	public Technology contSecWind;
	public Technology psychForMan;
	public Technology psychBinHorTran;
	public Technology liquidPhaTurb;
	public Technology hygienComHypo;
	public Technology basicCloCha;
	public Technology hyperBiodef;
	public Technology xenotaxo;
	public Technology enhScaDetMat;
	public Technology moodLiftAnal;
	public Technology synergNanoTreat;
	public Technology stemCellStiBea;
	public Technology countReaBio;
	public Technology inspirMedRes;
	public Technology postTrauWouProFie;
	public Technology tactStreRedi;
	public Technology advAnaTra;
	public Technology artCapMemOpt;
	public Technology astrobioanatomy;
	public Technology neuroTempAcc;
	public Technology beamAddTissMigr;
	public Technology biostaSprAttack;
	public Technology optMedErg;
	public Technology nanoProFiel;
	public Technology ultPreOrgStaData;
	public Technology sciAccComAct;
	public Technology medWithBor;
	public Technology advRobodefSys;
	public Technology nanBRefuelStre;
	public Technology traAdjPris;
	public Technology shielMomAccu;
	public Technology qThrusters;
	public Technology phoEneAmp;
	public Technology basicTele;
	public Technology vertIndNeuroFiel;
	public Technology partEneDisp;
	public Technology therTissuCata;
	public Technology antiAllo;
	public Technology impulContWave;
	public Technology alcuDrive;
	public Technology neutRadDetect;
	public Technology subSpaTunnel;
	public Technology wasteMatterCond;
	public Technology exoThermEneCont;
	public Technology bondEneRearr;
	public Technology bremmssAmplif;
	public Technology mattConvFueInj;
	public Technology antPartField;
	public Technology energWeapFreqModul;
	public Technology spacTimFoldQuantRecoBea;
	public Technology electrDeflLay;
	public Technology roboskele;
	public Technology bodyStabShielStr;
	public Technology sereField;
	public Technology radArmPlate;
	public Technology highEnePersAbsShield;
	public Technology algOptNewcomAgent;
	public Technology radNoisRedu;
	public Technology quantParallComp;
	public Technology advPeneTech;
	public Technology tradFrequSign;
	public Technology optimiXenoprof;
	public Technology subSpaAnomEval;
	public Technology spacTimFollowRadar;
	public Technology weapRepro;
	public Technology compAidTarg;
	public Technology multCrysGrowCham;
	public Technology electrDisturb;
	public Technology quantAnneal;
	public Technology improvTrajSolvinAlg;
	public Technology fuelConsumpOptimiza;
	public Technology happyPills;
	public Technology artifGuardAngels;
	public Technology engineer_XIX;
	public Technology vanguard_X;
	public Technology vanguard_I;
	public Technology vanguard_II;
	public Technology vanguard_III;
	public Technology vanguard_IV;
	public Technology vanguard_V;
	public Technology vanguard_VI;
	public Technology vanguard_VII;
	public Technology vanguard_VIII;
	public Technology vanguard_IX;
	public Technology vanguard_XI;
	public Technology marine_I;
	public Technology marine_II;
	public Technology marine_III;
	public Technology marine_IV;
	public Technology marine_V;
	public Technology marine_VI;
	public Technology marine_VII;
	public Technology marine_VIII;
	public Technology marine_IX;
	public Technology marine_X;
	public Technology marine_XI;
	public Technology marine_XII;
	public Technology marine_XIII;
	public Technology scout_I;
	public Technology scout_II;
	public Technology scout_III;
	public Technology scout_IV;
	public Technology scout_V;
	public Technology scout_VI;
	public Technology scout_XV;
	public Technology scout_VII;
	public Technology scout_VIII;
	public Technology scout_XVI;
	public Technology scout_XVII;
	public Technology scout_IX;
	public Technology scout_X;
	public Technology scout_XI;
	public Technology scout_XII;
	public Technology scout_XIII;
	public Technology scout_XIV;
	public Technology medic_I;
	public Technology medic_II;
	public Technology medic_III;
	public Technology medic_IV;
	public Technology medic_XI;
	public Technology medic_V;
	public Technology medic_VII;
	public Technology medic_VIII;
	public Technology medic_IX;
	public Technology medic_XII;
	public Technology medic_XIII;
	public Technology medic_X;
	public Technology engineer_I;
	public Technology engineer_II;
	public Technology engineer_III;
	public Technology engineer_IV;
	public Technology engineer_V;
	public Technology engineer_XIII;
	public Technology engineer_XVIII;
	public Technology thermalGoggles;
	public Technology engineer_VIII;
	public Technology engineer_IX;
	public Technology engineer_X;
	public Technology engineer_XI;
	public Technology jetpack;
	public Technology engineer_XX;
	public Technology engineer_XIV;
	public Technology mechanoArm;
	public Technology engineer_XVI;
	public Technology engineer_XVII;
	public Technology general_I;
	public Technology general_II;
	public Technology general_III;
	public Technology general_IV;
	public Technology general_V;
	public Technology general_VI;
	public Technology general_VII;
	public Technology general_VIII;
	public Technology general_IX;
	public Technology combatTeleporter;
	public Technology general_XI;
	public Technology general_XII;
	public Technology general_XIII;
	public Technology general_XV;
	public Technology marine_XIV;


	/// <summary>
	/// Per-category levels backing the chemistryLevel through informationLevel properties. Nothing
	/// in this class assigns them after this initializer, so each reads 1.
	/// </summary>
	int chemLevel = 1;
	int socLevel = 1; 
	int bioLevel = 1;
	int phyLevel = 1;
	int itLevel = 1;
	int overallLevel = 1;

	/// <summary>
	/// Private, so trees come only from Create. Every call builds a fresh set of Technology
	/// objects, so two trees never share an entry.
	/// </summary>
	TechTree(int seed)
	{
		// Must happen before any Technology is built, because RegisterTechnology adds into
		// current's collections.
		current = this;
		treeSeed = seed;
		techList = new List<Technology>();
		// 256 slots, so any arrayIndex outside 0 to 255 throws when RegisterTechnology indexes the
		// array.
		techArray = new Technology[256];
		technologyIDdict = new Dictionary<int, Technology>();
		
		// Arguments run id, translated name, translated description, a leading small number, five
		// numeric columns and a prerequisite id, where -1 means none. Here the first column holds
		// 10.
		superAcidFluids = new Technology(1, Language.GetTranslationByOriginal("Superacid Fluids"), Language.GetTranslationByOriginal("Replicated weapons cause 2% more corrosive damage."), 1, 10, 0, 0, 0, 0, -1);
		quasiEmpiricism = new Technology(2, Language.GetTranslationByOriginal("Quasi-empiricism"), Language.GetTranslationByOriginal("Researching alien items provides 0.5% more research points."), 1, 0, 6, 0, 0, 0, -1);
		advMedicalization = new Technology(3, Language.GetTranslationByOriginal("Advanced Medicalization"), Language.GetTranslationByOriginal("Marines are able to use stimpacks on themselves without help from a medic."), 1, 25, 20, 0, 0, 0, -1);
		reflectiteAlloys = new Technology(4, Language.GetTranslationByOriginal("Reflectite Alloys"), Language.GetTranslationByOriginal("Replicated armors are coated with a protective layer against radiation."), 1, 11, 0, 0, 12, 0, -1);
		rapidProteinStrAlign = new Technology(5, Language.GetTranslationByOriginal("Rapid Protein Structure Alignment"), Language.GetTranslationByOriginal("Cloning takes 25% less time."), 1, 15, 0, 0, 0, 17, -1);
		// The final 151 is the id given to happyPills further down. Prerequisites are passed as id
		// numbers, so the referenced technology need not be constructed first.
		enhancedSmartDrgs = new Technology(6, Language.GetTranslationByOriginal("Enhanced Smartdrugs"), Language.GetTranslationByOriginal("Happy pills last twice as long and are 10% more effective."), 1, 7, 18, 0, 0, 0, 151);
		evoGameTheory = new Technology(7, Language.GetTranslationByOriginal("Evolutionary Game-Theory"), Language.GetTranslationByOriginal("Crew members gain additional knowledge of weakest enemies during combat."), 1, 0, 11, 13, 0, 0, -1);
		empiAstro = new Technology(8, Language.GetTranslationByOriginal("Empirical Astrology"), Language.GetTranslationByOriginal("Crew members perform more critical strikes and dodge more depending on the ships position on the map."), 1, 0, 59, 0, 88, 0, -1);		
		cultBehavModel = new Technology(9, Language.GetTranslationByOriginal("Cultural Behaviour Modelling"), Language.GetTranslationByOriginal("You gain access to additional information about enemies during combat."), 1, 0, 56, 0, 0, 34, -1);
		// One of two entries, with ekyprUniv, whose leading number is 2 instead of 1.
		rnaSynth = new Technology(10, Language.GetTranslationByOriginal("RNA Synthesis"), Language.GetTranslationByOriginal("You can now clone several clones at the same time."), 2, 15, 0, 14, 0, 0, -1);
		neuroCognRepair = new Technology(11, Language.GetTranslationByOriginal("Neurocognitive Repairing"), Language.GetTranslationByOriginal("Your medics' heal over time abilities have a change to remove negative psychological effects."), 1, 0, 45, 60, 0, 0, -1);
		panGalBioResearch = new Technology(12, Language.GetTranslationByOriginal("Pan-Galactic Biodiversity Research"), Language.GetTranslationByOriginal("You gain access to statistical data of the galaxys inhabitants."), 1, 0, 0, 75, 0, 0, -1);
		impGenomAss = new Technology(13, Language.GetTranslationByOriginal("Improved Genome Assembly"), Language.GetTranslationByOriginal("Cloning fails half as much."), 1, 0, 0, 20, 0, 51, -1);
		nanoMat = new Technology(14, Language.GetTranslationByOriginal("Nano-Materials"), Language.GetTranslationByOriginal("Replicated weapons weigh 25% less."), 1, 5, 0, 0, 6, 0, -1);
		socPhy = new Technology(15, Language.GetTranslationByOriginal("Sociophysics"), Language.GetTranslationByOriginal("Crewmembers that use particle weapons have 100% morale boost."), 1, 0, 16, 0, 20, 0, -1);
		magMonopoly = new Technology(16, Language.GetTranslationByOriginal("Magnetic Monopoly"), Language.GetTranslationByOriginal("Replicated railguns and sub-railguns reload 50% faster."), 1, 0, 0, 0, 22, 0, -1);
		ekyprUniv = new Technology(17, Language.GetTranslationByOriginal("Ekyprotic Universe"), Language.GetTranslationByOriginal("You realize you can travel from the edge of the galaxy to an opposite one."), 2, 0, 0, 0, 87, 0, -1);
		dbraneBendReactors = new Technology(18, Language.GetTranslationByOriginal("D-Brane Bending Reactors"), Language.GetTranslationByOriginal("Ship's engines consume 33% of the fuel it used to."), 1, 0, 0, 0, 70, 18, -1);
		dynaMolModeling = new Technology(19, Language.GetTranslationByOriginal("Dynamic Molecular Modelling"), Language.GetTranslationByOriginal("Replication defects are 30% less frequent."), 1, 15, 0, 0, 0, 32, -1);
		impPsychoProf = new Technology(20, Language.GetTranslationByOriginal("Improved Psychoprofiling"), Language.GetTranslationByOriginal("Crewmembers gain 10% of their morale during a bioscan by a medic."), 1, 0, 23, 0, 0, 30, -1);
		impQuantCoher = new Technology(21, Language.GetTranslationByOriginal("Improved Quantum Coherence"), Language.GetTranslationByOriginal("Ships computers are 400% more efficient lowering computation time of research projects considerably."), 1, 0, 0, 0, 34, 21, -1);
		hyperAdaptiveCrimeware = new Technology(22, Language.GetTranslationByOriginal("Hyperadaptive Crimeware"), Language.GetTranslationByOriginal("You can now hack through most powerful cybersystems in the galaxy."), 1, 0, 0, 0, 0, 80, -1);
		battleSymphReload = new Technology(23, Language.GetTranslationByOriginal("Battle Symphony Reloaders"), Language.GetTranslationByOriginal("When marine uses automatic reloader nearby allies gain more benefit from heals (+20% more healing done to them)."), 1, 2, 0, 0, 0, 0, -1);
		polyoxideJackets = new Technology(24, Language.GetTranslationByOriginal("Polyoxidizing Jackets"), Language.GetTranslationByOriginal("Projectiles and bullets corrode enemy's armor lowering their armor by 5% and increases damage taken by 3% per application."), 1, 4, 0, 0, 0, 0, -1);
		ttxCoating = new Technology(25, Language.GetTranslationByOriginal("TTX-Coating"), Language.GetTranslationByOriginal("5% chance to inflict nerve damage debuff on melee attacks slowing enemy attack and walk speed down."), 1, 6, 0, 0, 0, 0, -1);
		impulseReftSMA = new Technology(26, Language.GetTranslationByOriginal("Impulse Reflecting Smart Memory Alloys"), Language.GetTranslationByOriginal("Armors deflect small portion of melee damage dealt to the wearer."), 1, 8, 0, 0, 0, 0, -1);
		metabWasteRel = new Technology(27, Language.GetTranslationByOriginal("Metabolic Waste Relocator"), Language.GetTranslationByOriginal("M-phase booster leaves a toxic residue behind when healing crew members. Nearby enemies take corrosive dmg. Effect lasts 10s."), 1, 10, 0, 0, 0, 0, -1);
		advSideReact = new Technology(28, Language.GetTranslationByOriginal("Advanced Sidereaction Control Systems"), Language.GetTranslationByOriginal("Cloning can sometimes also clone a random piece of equipment."), 1, 12, 0, 0, 0, 0, -1);
		ambidextro = new Technology(29, Language.GetTranslationByOriginal("Ambidextrohol"), Language.GetTranslationByOriginal("Dual-wielding weapons has 10% increased chance to hit and critically hit marine's targets."), 1, 14, 0, 0, 0, 0, -1);
		rapidAdaptOx = new Technology(30, Language.GetTranslationByOriginal("Rapidly Adapting Oxidelayers"), Language.GetTranslationByOriginal("Taking corrosive damage will increase armor's armor stat by 25%."), 1, 16, 0, 0, 0, 0, -1);
		// Ids jump from 30 to 40 here. Ids need not be contiguous; only uniqueness is checked, in
		// RegisterTechnology.
		extenDissReact = new Technology(40, Language.GetTranslationByOriginal("Extended Dissociation Reactions"), Language.GetTranslationByOriginal("Corrosive damage dealing weapons also afflict enemy with Extended Dissociation effect which causes corrosion damage over time."), 1, 18, 0, 0, 0, 0, -1);
		resilienOptLatt = new Technology(41, Language.GetTranslationByOriginal("Resilience Optimized Lattices"), Language.GetTranslationByOriginal("Replicated armors and helmets have their armor ratings increased by 15%."), 1, 20, 0, 0, 0, 0, -1);
		revoluProjProp = new Technology(42, Language.GetTranslationByOriginal("Revolutionary Projectile Propellants"), Language.GetTranslationByOriginal("Projectiles travel 20% faster and ricochetting bullets have a 20% chance to hit an additional enemy target for 50% original bullet damage."), 1, 22, 0, 0, 0, 0, -1);
		chemContSCG = new Technology(43, Language.GetTranslationByOriginal("Chemical Control of Stem Cell Growth"), Language.GetTranslationByOriginal("Cloning lets you reallocate 20 training points."), 1, 24, 0, 0, 0, 0, -1);
		// Prerequisite 40 is extenDissReact, constructed just above; radicDelayedDtonat uses the
		// same prerequisite.
		cataluzFM = new Technology(44, Language.GetTranslationByOriginal("Catalyzing Field Modificator"), Language.GetTranslationByOriginal("Hitting an enemy with amplified bullets will spread any corrosive status effects on the target to nearby enemies and deal extra 100% bullet damage."), 1, 26, 0, 0, 0, 0, 40);
		prefrontCortStim = new Technology(45, Language.GetTranslationByOriginal("Prefrontal Cortex Stimulants"), Language.GetTranslationByOriginal("Happy pills now also raise intellect by 20."), 1, 28, 0, 0, 0, 0, 151);
		seleOxidInhib = new Technology(46, Language.GetTranslationByOriginal("Selective Oxidase Inhibitors"), Language.GetTranslationByOriginal("Stimpacks last twice as long and boost stamina 200%."), 1, 30, 0, 0, 0, 0, -1);
		highEneMolRe = new Technology(47, Language.GetTranslationByOriginal("High-energy Molecule Rearrangement"), Language.GetTranslationByOriginal("You are able to use matter as fuel and turn fuel to matter."), 1, 32, 0, 0, 0, 0, -1);
		oxidStreRel = new Technology(48, Language.GetTranslationByOriginal("Oxidative Stress Redirection"), Language.GetTranslationByOriginal("Heavy armors reflect 50% of physical and corrosive damage back to the attacker."), 1, 34, 0, 0, 0, 0, -1);
		longRangCataTun = new Technology(49, Language.GetTranslationByOriginal("Long Range Catalytic Tunneling"), Language.GetTranslationByOriginal("Marines' haste field affects the whole landing party."), 1, 82, 0, 0, 0, 0, -1);
		radicDelayedDtonat = new Technology(50, Language.GetTranslationByOriginal("Radical Delayed Detonatonation"), Language.GetTranslationByOriginal("Extended dissociation effect causes a chemical explosion when fading."), 1, 36, 0, 0, 0, 0, 40);
		hyperexpTherm = new Technology(51, Language.GetTranslationByOriginal("Hyperexpanding Thermoplastics"), Language.GetTranslationByOriginal("Projectiles spawn toxic glue that slows enemies down and also damages them over time."), 1, 38, 0, 0, 0, 0, -1);
		miniatexplomat = new Technology(52, Language.GetTranslationByOriginal("Miniaturized Explosive Materials"), Language.GetTranslationByOriginal("Explosives spawn additional child explosives dealing massive amounts of corr, fire and rad dmg. Allies are protected from this damage."), 1, 40, 0, 0, 0, 0, -1);
		chemEnhNumbSong = new Technology(53, Language.GetTranslationByOriginal("Chemically Enhanced Numbing Songs"), Language.GetTranslationByOriginal("Marines gain additional 10% damage mitigation."), 1, 42, 0, 0, 0, 0, -1);
		bioenhElastFab = new Technology(54, Language.GetTranslationByOriginal("Bioenhancing Elastic Fabrics"), Language.GetTranslationByOriginal("Wearing a light armor increases tool use speed by 20%."), 1, 44, 0, 0, 0, 0, -1);
		thermoImpGrenades = new Technology(55, Language.GetTranslationByOriginal("Thermoimpulse Grenades"), Language.GetTranslationByOriginal("Marines can blast through doors using new thermotoxically doped impulse grenades."), 1, 78, 0, 0, 16, 0, -1);
		imprEnamelCoatingforDrones = new Technology(56, Language.GetTranslationByOriginal("Improved Enamel Coating for Drones"), Language.GetTranslationByOriginal("Drones absorb 50% of the corrosive dmg done to them."), 1, 46, 0, 0, 0, 0, -1);
		acidophRoboaracs = new Technology(57, Language.GetTranslationByOriginal("Thermophilic Roboarachnids"), Language.GetTranslationByOriginal("Explosions spawn minisize spider robots that attack enemies."), 1, 48, 0, 0, 0, 62, -1);
		weaponHighlighter = new Technology(58, Language.GetTranslationByOriginal("Weapon Highlighter"), Language.GetTranslationByOriginal("Scouts have a chance to disarm enemies when equipping target marker tool. Weaker enemies have a higher chance to be disarmed."), 1, 0, 2, 0, 0, 0, -1);		
		advCombatMentalTraining = new Technology(59, Language.GetTranslationByOriginal("Advanced Combat Mental Training"), Language.GetTranslationByOriginal("When crew members lose morale surrounding crewmembers morale decrease is reduced by 25%."), 1, 0, 13, 0, 0, 0, -1);
		militarySalutoGen = new Technology(60, Language.GetTranslationByOriginal("Military Salutogenic Training"), Language.GetTranslationByOriginal("Vanguards are immune to psychological status effects, such as fear, mind control and confusion."), 1, 0, 4, 0, 0, 0, -1);
		instictAiming = new Technology(61, Language.GetTranslationByOriginal("Instinctive Aiming"), Language.GetTranslationByOriginal("Characters remaining stationary increases their hit rating by 2% per second. Maximum effect is 10% bonus to hit rating."), 1, 0, 6, 0, 0, 0, -1);
		tactiMoralDiag = new Technology(62, Language.GetTranslationByOriginal("Tactical Morale Diagnostics"), Language.GetTranslationByOriginal("You will be able to see morale status of enemies."), 1, 0, 29, 0, 0, 0, -1);
		sciTechSoc = new Technology(63, Language.GetTranslationByOriginal("Science, Technology and Society"), Language.GetTranslationByOriginal("Research times decreased 25%."), 1, 0, 8, 0, 0, 0, -1);
		holonimationBehavDistr = new Technology(64, Language.GetTranslationByOriginal("Holonimation Behaviour Redistribution"), Language.GetTranslationByOriginal("Holoprojectors threat generation works as an aura around the chosen vanguard."), 1, 0, 36, 0, 0, 0, -1);
		blameProjTechs = new Technology(65, Language.GetTranslationByOriginal("Blame Projection Techniques"), Language.GetTranslationByOriginal("Distracted enemies also start to attack nearby allies."), 1, 0, 43, 0, 0, 0, -1);
		parahistoricEval = new Technology(66, Language.GetTranslationByOriginal("Parahistoric Evaluation"), Language.GetTranslationByOriginal("Black Market broker reveals the quality of a few items per item category (one reveal per 5 items). Broker isn't always reliable."), 1, 0, 10, 0, 0, 0, -1);
		intergalTradNegos = new Technology(67, Language.GetTranslationByOriginal("Intergalactic Trading Negotiations"), Language.GetTranslationByOriginal("You are able to trade 5 more items per item type."), 1, 0, 12, 0, 0, 0, -1);
		enhanSelfCon = new Technology(68, Language.GetTranslationByOriginal("Enhanced Self-Consciousness"), Language.GetTranslationByOriginal("When crew members are afflicted with a negative status effect their speed is increased by 15 and movement speed by 20%."), 1, 0, 14, 0, 0, 0, -1);
		galTradOrg = new Technology(69, Language.GetTranslationByOriginal("Galaxy Trade Organization"), Language.GetTranslationByOriginal("You are able to trade 5 more items per item type."), 1, 0, 16, 0, 0, 0, -1);
		psychoSocPhyRep = new Technology(70, Language.GetTranslationByOriginal("Psychosociophysical Reprogramming"), Language.GetTranslationByOriginal("Hiring troops will let you reallocate 30 of their training points."), 1, 0, 18, 0, 0, 0, -1);
		mandDisDrill = new Technology(71, Language.GetTranslationByOriginal("Mandatory Disaster Drills"), Language.GetTranslationByOriginal("Psychological status effects, such as fear, mind control and confusion last for 50% less time."), 1, 0, 20, 0, 0, 0, -1);
		adaptMindBodHard = new Technology(72, Language.GetTranslationByOriginal("Adaptive Mind-Body-Hardiness"), Language.GetTranslationByOriginal("Negative status effects increase max HP by 20% for 10s."), 1, 0, 22, 0, 0, 0, -1);
		penetratingTraBa = new Technology(73, Language.GetTranslationByOriginal("Penetrating Trade Barriers"), Language.GetTranslationByOriginal("You are able to trade with hostile civilizations. 5 More items to trade."), 1, 0, 80, 0, 0, 0, -1);
		illusionIndNeuAda = new Technology(74, Language.GetTranslationByOriginal("Illusion Induced Neural Adaptation"), Language.GetTranslationByOriginal("Stealth detectors are no longer able to detect stealthed characters unless they are really close to the detector."), 1, 0, 24, 0, 0, 0, -1);
		psychopatternRepla = new Technology(75, Language.GetTranslationByOriginal("Psychopattern Replacements"), Language.GetTranslationByOriginal("Cloning lets you reallocate 20 more training points."), 1, 0, 26, 0, 0, 0, -1);
		novelConseptuFrame = new Technology(76, Language.GetTranslationByOriginal("Novel Conseptual Frameworks"), Language.GetTranslationByOriginal("Research times halved. Additional extra 5% research points gained from alien artifacts."), 1, 0, 28, 0, 0, 0, -1);
		galaIteAr = new Technology(77, Language.GetTranslationByOriginal("Galactic Item Archive"), Language.GetTranslationByOriginal("You are able to see one modifier type on items in the black market."), 1, 0, 30, 0, 0, 0, -1);
		unwaverSelfImg = new Technology(78, Language.GetTranslationByOriginal("Unwavering Self-Image"), Language.GetTranslationByOriginal("Crew members are immune to stat lowering effects on equipment and status effects."), 1, 0, 32, 0, 0, 0, -1);
		advHolocryGrating = new Technology(79, Language.GetTranslationByOriginal("Advanced Holocrystal Grating"), Language.GetTranslationByOriginal("Holoprojectors threat redirection works also for the nearest marine to the scout."), 1, 5, 5, 0, 0, 0, -1);
		contSecWind = new Technology(80, Language.GetTranslationByOriginal("Controlled Second Wind"), Language.GetTranslationByOriginal("Strength is increased by 25% when below 50% health."), 1, 0, 34, 0, 0, 0, -1);
		psychForMan = new Technology(81, Language.GetTranslationByOriginal("Psychodirected Force Manipulators"), Language.GetTranslationByOriginal("Strength will decrease effectiveness of knockback effects."), 1, 0, 36, 0, 0, 0, -1);
		psychBinHorTran = new Technology(82, Language.GetTranslationByOriginal("Psychological Binary Horror Translator"), Language.GetTranslationByOriginal("Psycho augmentator works on mechanical targets and drones also."), 1, 0, 53, 0, 0, 11, -1);
		liquidPhaTurb = new Technology(83, Language.GetTranslationByOriginal("Liquid Phase Turbofluctuator"), Language.GetTranslationByOriginal("Damage taken from status effects won't break stealth."), 1, 0, 38, 0, 0, 0, -1);
		hygienComHypo = new Technology(84, Language.GetTranslationByOriginal("Hygienic Combat Hypoinjections"), Language.GetTranslationByOriginal("Medics are able to use stimpack injectors (only targetable on marines)."), 1, 0, 0, 2, 0, 0, -1);
		// Id 85 is the one technology NewTotalLevel leaves out and
		// ResetTreeAndRefundResearchPoints never clears, so it costs no tier progress and survives
		// a reset.
		basicCloCha = new Technology(85, Language.GetTranslationByOriginal("Basic Cloning Chambers"), Language.GetTranslationByOriginal("You are able to clone your crew members in the cloning lab. (Clones lose 50% of their level and stats)"), 1, 0, 0, 2, 0, 0, -1);
		hyperBiodef = new Technology(86, Language.GetTranslationByOriginal("Hyperadaptive Biodefences"), Language.GetTranslationByOriginal("Removing a negative status effect makes the crew member immune to that type of status effect for 30s."), 1, 0, 0, 4, 0, 0, -1);
		xenotaxo = new Technology(87, Language.GetTranslationByOriginal("Xenotaxonomy"), Language.GetTranslationByOriginal("You are able to see maximum health of enemies."), 1, 0, 0, 11, 0, 0, -1);
		enhScaDetMat = new Technology(88, Language.GetTranslationByOriginal("Enhanced Scanner Detector Materials"), Language.GetTranslationByOriginal("Bioscans are able to remove all negative status effects from the current target (instead of only one effect)."), 1, 0, 0, 6, 0, 0, -1);
		moodLiftAnal = new Technology(89, Language.GetTranslationByOriginal("Mood-Lifting Analgesics"), Language.GetTranslationByOriginal("Happy pills now also raise stamina by 20."), 1, 0, 0, 8, 0, 0, 151);
		synergNanoTreat = new Technology(90, Language.GetTranslationByOriginal("Karyorestorative Beam"), Language.GetTranslationByOriginal("Tissue repair beam range increased by 0.7 units and it removes all negative status effects from the target."), 1, 0, 0, 10, 0, 0, -1);
		stemCellStiBea = new Technology(91, Language.GetTranslationByOriginal("Stem Cell Stimulation Beams"), Language.GetTranslationByOriginal("Clones retain 75% of their level and stats."), 1, 0, 0, 30, 0, 0, -1);
		countReaBio = new Technology(92, Language.GetTranslationByOriginal("Counter-Reactive Bioempathy"), Language.GetTranslationByOriginal("Negative biomechanical and psychological status effects have a 5% chance of duplicating on its caster."), 1, 0, 0, 12, 0, 0, -1);
		inspirMedRes = new Technology(93, Language.GetTranslationByOriginal("Inspiring Medical Research"), Language.GetTranslationByOriginal("You have 12% chance of gaining a hyper wound gel after finishing a research project."), 1, 0, 0, 14, 0, 0, -1);
		postTrauWouProFie = new Technology(94, Language.GetTranslationByOriginal("Post-Trauma Wound Protection Field"), Language.GetTranslationByOriginal("Bioscan leaves an absorb shield on the target for 30s. Absorbs up to [level * 150] damage."), 1, 0, 0, 16, 0, 0, -1);
		tactStreRedi = new Technology(95, Language.GetTranslationByOriginal("Tactical Stress Redirection"), Language.GetTranslationByOriginal("Units afflicted by negative status effects will gain an aura that leeches life from nearby enemies."), 1, 0, 0, 18, 0, 0, -1);
		advAnaTra = new Technology(96, Language.GetTranslationByOriginal("Advanced Anatomy Training"), Language.GetTranslationByOriginal("Scouts' crit rating increased by 15%. Crits add a crippling debuff."), 1, 0, 0, 20, 0, 0, -1);
		artCapMemOpt = new Technology(97, Language.GetTranslationByOriginal("Articular Capsule Membrane Optimizing"), Language.GetTranslationByOriginal("Marines have their speed increased for 8s when healed by a medic. Minimum increase is 10 and maximum 20% of marine's base speed."), 1, 0, 0, 22, 0, 0, -1);
		astrobioanatomy = new Technology(98, Language.GetTranslationByOriginal("Astrobioanatomy"), Language.GetTranslationByOriginal("You are able to see base stats and status effects of enemies."), 1, 0, 0, 63, 0, 0, -1);
		neuroTempAcc = new Technology(99, Language.GetTranslationByOriginal("Neurotemporal Acceleration"), Language.GetTranslationByOriginal("Clones retain 90% of their level and stats."), 1, 0, 0, 67, 0, 0, -1);
		beamAddTissMigr = new Technology(100, Language.GetTranslationByOriginal("Beam Assisted Tissue Migration"), Language.GetTranslationByOriginal("Defibrillators are now able to heal friendly units by using 15% of medics current health and channeling that to the wounded friendly unit healing 5 times the health drained."), 1, 0, 0, 24, 0, 0, -1);
		biostaSprAttack = new Technology(101, Language.GetTranslationByOriginal("Biostatus Spreading Attackbots"), Language.GetTranslationByOriginal("Biomechanical status effects, such as cripple, weakness and bleeding, on enemies have a 50% chance to spread to nearby enemies when fading."), 1, 0, 0, 26, 0, 0, -1);
		optMedErg = new Technology(102, Language.GetTranslationByOriginal("Optimized Medical Ergonomy"), Language.GetTranslationByOriginal("Healing cooldowns are affected by haste effects."), 1, 0, 0, 82, 0, 0, -1);
		nanoProFiel = new Technology(103, Language.GetTranslationByOriginal("Nanobot Protection Field"), Language.GetTranslationByOriginal("Removing a heal over time effect from a crew member will result in 10s paralysis effect on the remover."), 1, 0, 0, 97, 0, 0, -1);
		ultPreOrgStaData = new Technology(104, Language.GetTranslationByOriginal("Ultra-Precise Organism Status Data"), Language.GetTranslationByOriginal("Bioscan removes all negative effects from the target."), 1, 0, 0, 100, 0, 0, -1);
		sciAccComAct = new Technology(105, Language.GetTranslationByOriginal("Scientifically Accurate Combat Acting"), Language.GetTranslationByOriginal("Crew members with over 90% morale left can try to fake death when HP goes below 10%. Threat will reset."), 1, 0, 29, 65, 0, 0, -1);
		medWithBor = new Technology(106, Language.GetTranslationByOriginal("Medics Without Borders"), Language.GetTranslationByOriginal("Medics produce 25% less threat when healing."), 1, 0, 0, 28, 0, 0, -1);
		advRobodefSys = new Technology(107, Language.GetTranslationByOriginal("Advanced Robodefence Systems"), Language.GetTranslationByOriginal("Attacking drones and other robotic beings can sometimes blind and cripple enemy units. (10% / 10% chance)"), 1, 0, 0, 30, 0, 0, -1);
		nanBRefuelStre = new Technology(108, Language.GetTranslationByOriginal("Nanobot Longevity Optimizations"), Language.GetTranslationByOriginal("Nanobot injection duration increased from 8s to 11s."), 1, 0, 0, 32, 0, 0, -1);
		traAdjPris = new Technology(109, Language.GetTranslationByOriginal("Trajectory Adjusting Prisms"), Language.GetTranslationByOriginal("Nanobot stream chains to an additional target healing 50% of the original amount."), 1, 0, 0, 34, 0, 0, -1);
		shielMomAccu = new Technology(110, Language.GetTranslationByOriginal("Shield Momentum Accustomization"), Language.GetTranslationByOriginal("Vanguards with kinetic shields can charge towards enemies attacking friendly crew members taunting the enemy and stunning it. 15 sec cooldown."), 1, 0, 0, 0, 2, 0, -1);
		qThrusters = new Technology(111, Language.GetTranslationByOriginal("Q-thrusters"), Language.GetTranslationByOriginal("Traveling requires 20% less fuel."), 1, 0, 0, 0, 4, 0, -1);
		phoEneAmp = new Technology(112, Language.GetTranslationByOriginal("Photon Energy Amplifiers"), Language.GetTranslationByOriginal("Energy weapons have a 5% chance to set target on fire for 10s dealing X amoun of dmg /s."), 1, 0, 0, 0, 6, 0, -1);
		basicTele = new Technology(113, Language.GetTranslationByOriginal("Interferometric Transporting"), Language.GetTranslationByOriginal("You can teleport your crew members to previously visited locations on planets."), 1, 0, 0, 0, 13, 0, -1);
		vertIndNeuroFiel = new Technology(114, Language.GetTranslationByOriginal("Vertigo Inducing Neurostimulatory Field"), Language.GetTranslationByOriginal("Marine haste fields have ability to stun enemies. Stun occures on average once per 10s."), 1, 0, 0, 0, 10, 0, -1);
		partEneDisp = new Technology(115, Language.GetTranslationByOriginal("Particle Energy Dispersing Alloys"), Language.GetTranslationByOriginal("Decreases damage taken from energy weapon fire and radiation effects by 20%."), 1, 0, 0, 0, 12, 0, -1);
		therTissuCata = new Technology(116, Language.GetTranslationByOriginal("Thin Layer Tissuerepair Catalysts"), Language.GetTranslationByOriginal("20% additional healing to targets with light armor."), 1, 0, 0, 0, 20, 0, -1);
		antiAllo = new Technology(117, Language.GetTranslationByOriginal("Antioxidative Alloys"), Language.GetTranslationByOriginal("Corrosive status effect duration decreased by 33%."), 1, 0, 0, 0, 16, 0, -1);
		impulContWave = new Technology(118, Language.GetTranslationByOriginal("Impulse Continuum Wave"), Language.GetTranslationByOriginal("Assault frame has a knockback effect inside an area in front of the vanguard."), 1, 0, 0, 0, 18, 0, -1);
		alcuDrive = new Technology(119, Language.GetTranslationByOriginal("Alcubierre Drive"), Language.GetTranslationByOriginal("Ships movement is 50% faster while maintaining the same fuel consumption. Hostile enemy encounters while travelling decreased by 30%."), 1, 0, 0, 0, 20, 0, -1);
		neutRadDetect = new Technology(120, Language.GetTranslationByOriginal("Neutrino Radar Detectors"), Language.GetTranslationByOriginal("Radars are able to see the whole layout of the target location."), 1, 0, 0, 0, 48, 0, -1);
		// Requires id 113, basicTele. spacTimFoldQuantRecoBea in turn requires this entry's id
		// 121, forming a three-step chain.
		subSpaTunnel = new Technology(121, Language.GetTranslationByOriginal("Subspace Tunneling"), Language.GetTranslationByOriginal("Teleporting is now possible to previously unvisited locations but can fail sometimes."), 1, 0, 0, 0, 53, 0, 113);
		wasteMatterCond = new Technology(122, Language.GetTranslationByOriginal("Waste Matter Condenser"), Language.GetTranslationByOriginal("You are able to produce 20% more matter when disintegrating items."), 1, 0, 0, 0, 26, 0, -1);
		exoThermEneCont = new Technology(123, Language.GetTranslationByOriginal("Exothermic Energy Container Failure"), Language.GetTranslationByOriginal("Weapon malfunction sets the weapon on fire."), 1, 0, 0, 0, 28, 0, -1);
		bondEneRearr = new Technology(124, Language.GetTranslationByOriginal("Bond Energy Rearrangement Field"), Language.GetTranslationByOriginal("The amount of total fire resistance on equipment is added to fire damage of the character's main weapon."), 1, 0, 0, 0, 30, 0, -1);
		bremmssAmplif = new Technology(125, Language.GetTranslationByOriginal("Bremsstrahlung Amplifiers"), Language.GetTranslationByOriginal("5% of ranged damage taken is stored into character's equipment. The stored energy is released as radiation damage when the character gets hit by a melee attack."), 1, 0, 0, 0, 32, 0, -1);
		mattConvFueInj = new Technology(126, Language.GetTranslationByOriginal("Matter Conversion Injectors"), Language.GetTranslationByOriginal("You are able to use matter as fuel and turn fuel to matter."), 1, 0, 0, 0, 34, 0, -1);
		antPartField = new Technology(127, Language.GetTranslationByOriginal("Antiparticle Field"), Language.GetTranslationByOriginal("Dome shield makes every unit affected deal additional radiation damage."), 1, 0, 0, 0, 36, 0, -1);
		energWeapFreqModul = new Technology(128, Language.GetTranslationByOriginal("Energy Weapon Frequency Modulators"), Language.GetTranslationByOriginal("Energy weapon fire passes through absorb shields."), 1, 0, 0, 0, 38, 0, -1);
		spacTimFoldQuantRecoBea = new Technology(129, Language.GetTranslationByOriginal("Space-Time Folding Quantum Reconstruction Beam"), Language.GetTranslationByOriginal("Teleporting is now possible to previously unvisited locations without risk of failure."), 1, 0, 0, 0, 40, 0, 121);
		electrDeflLay = new Technology(130, Language.GetTranslationByOriginal("Electromagnetic Deflector Layers"), Language.GetTranslationByOriginal("Heavy armors reflect 50% of damage done by energy weapons."), 1, 0, 0, 0, 42, 0, -1);
		roboskele = new Technology(131, Language.GetTranslationByOriginal("Roboskeleton"), Language.GetTranslationByOriginal("Heavy armors have 50% weight reduction for vanguards."), 1, 0, 0, 0, 44, 0, -1);
		bodyStabShielStr = new Technology(132, Language.GetTranslationByOriginal("Body Stabilizing Shield Structure"), Language.GetTranslationByOriginal("Intercepting with a kinetic shield also removes movement impairing status effects"), 1, 0, 0, 0, 46, 0, -1);
		sereField = new Technology(133, Language.GetTranslationByOriginal("Serenity Field"), Language.GetTranslationByOriginal("Prolate shield heals the target over time. Effect scales with level of the caster."), 1, 0, 0, 0, 48, 0, -1);
		radArmPlate = new Technology(134, Language.GetTranslationByOriginal("Warp Cell Lining"), Language.GetTranslationByOriginal("Wearing light armor allows the wearer to dodge bullets."), 1, 0, 0, 0, 50, 0, -1);
		highEnePersAbsShield = new Technology(135, Language.GetTranslationByOriginal("High-energy Personal Absorb Shield"), Language.GetTranslationByOriginal("Vanguards have slowly refilling permanent absorb shield which can absorb a huge amount of damage and explodes when depleted."), 1, 0, 0, 0, 52, 0, -1);
		algOptNewcomAgent = new Technology(136, Language.GetTranslationByOriginal("Newcomer Agents"), Language.GetTranslationByOriginal("Nerve gas effect last twice as long."), 1, 0, 0, 0, 0, 2, -1);
		radNoisRedu = new Technology(137, Language.GetTranslationByOriginal("Radar Noise Reduction"), Language.GetTranslationByOriginal("Radar range is increased. Radar reveals the exact level of enemies inhabiting the worlds."), 1, 0, 0, 0, 0, 4, -1);
		quantParallComp = new Technology(138, Language.GetTranslationByOriginal("Quantum Parallel Computing"), Language.GetTranslationByOriginal("You gain 0.3 fuel for every alien research project you finish."), 1, 0, 0, 0, 0, 6, -1);
		advPeneTech = new Technology(139, Language.GetTranslationByOriginal("Advanced Penetration Techniques"), Language.GetTranslationByOriginal("Engineers are able to hack medium skill level doors."), 1, 0, 0, 0, 0, 13, -1);
		tradFrequSign = new Technology(140, Language.GetTranslationByOriginal("Trade Frequency Signaling"), Language.GetTranslationByOriginal("You will be able to see on the galaxy map which worlds have a market available on them."), 1, 0, 0, 0, 0, 16, -1);
		optimiXenoprof = new Technology(141, Language.GetTranslationByOriginal("Optimized Xenoprofanities"), Language.GetTranslationByOriginal("Universal profanophones aoe effects range increases and affected units target the vanguard 3s longer."), 1, 0, 0, 0, 0, 10, -1);
		subSpaAnomEval = new Technology(142, Language.GetTranslationByOriginal("Subspace Anomaly Evaluation"), Language.GetTranslationByOriginal("You can see destination of teleporters on the map if you have even a single engineer in the landing party."), 1, 0, 0, 0, 0, 26, -1);
		spacTimFollowRadar = new Technology(143, Language.GetTranslationByOriginal("Multi-Purpose Radar Mainframe"), Language.GetTranslationByOriginal("Radar range increased and research times decreased by 25%. You are able to see locations of market stations on the galaxy map."), 1, 0, 0, 0, 0, 14, -1);
		weapRepro = new Technology(144, Language.GetTranslationByOriginal("Weapon Reprogramming"), Language.GetTranslationByOriginal("Malfunctioning weapon starts to shoot the enemy who is wielding it."), 1, 0, 0, 0, 0, 16, -1);
		compAidTarg = new Technology(145, Language.GetTranslationByOriginal("Computer Aided Targeting"), Language.GetTranslationByOriginal("Targetting with ranged weapons improved. Hit rating increased by 10%."), 1, 0, 0, 0, 0, 18, -1);
		multCrysGrowCham = new Technology(146, Language.GetTranslationByOriginal("Multicrystal Growth Chambers"), Language.GetTranslationByOriginal("Replicating items costs 20% less matter and you can replicate multiple copies of the same item simultanously."), 1, 0, 0, 0, 0, 20, -1);
		electrDisturb = new Technology(147, Language.GetTranslationByOriginal("Electromagnetic Disturbators"), Language.GetTranslationByOriginal("Bioscans destroy any drones attacking the scanned unit."), 1, 0, 0, 0, 0, 22, -1);
		quantAnneal = new Technology(148, Language.GetTranslationByOriginal("Quantum Annealing"), Language.GetTranslationByOriginal("You gain an additional +5% research point if you have at least 3 simultaneosly running research projects."), 1, 0, 0, 0, 0, 24, -1);
		improvTrajSolvinAlg = new Technology(149, Language.GetTranslationByOriginal("Improved Trajectory Solving Algorithms"), Language.GetTranslationByOriginal("Travelling between two previously visited location halves the fuel consumption."), 1, 0, 0, 0, 0, 26, -1);
		fuelConsumpOptimiza = new Technology(150, Language.GetTranslationByOriginal("Fuel Consumption Optimization"), Language.GetTranslationByOriginal("You can use research points as fuel."), 1, 0, 0, 0, 0, 28, -1);
		// happyPills is id 151, the prerequisite named by enhancedSmartDrgs, prefrontCortStim and
		// moodLiftAnal above.
		happyPills = new Technology(151, Language.GetTranslationByOriginal("Happy Pills"), Language.GetTranslationByOriginal("Medics can prescribe other crew members pills which heals the crew member when he gets damaged. The effect can only happen 3 times."), 1, 52, 0, 0, 0, 0, -1);
		artifGuardAngels = new Technology(152, Language.GetTranslationByOriginal("Artificial Guardian Angels"), Language.GetTranslationByOriginal("Using M-phase booster also spawns healing drones which heal allies. Maximum of 5 drones can be active concurrently."), 1, 0, 0, 0, 0, 30, -1);
		// From here on the leading number is 0. This entry puts its single requirement in the
		// fifth column.
		engineer_XIX = new Technology(153, Language.GetTranslationByOriginal("Biohacking"), Language.GetTranslationByOriginal("Engineers are able to use hacking tools to bring dead crew members back to life."), 0, 0, 0, 0, 0, 30, -1);
		// The vanguard entries put their value in the fourth column, rising by 2 per entry from 54
		// to 72.
		vanguard_X = new Technology(154, Language.GetTranslationByOriginal("Detonation Rig"), Language.GetTranslationByOriginal("Assault frame explodes upon impact. Vanguard is protected from this damage."), 0, 0, 0, 0, 54, 0, -1);
		vanguard_I = new Technology(155, Language.GetTranslationByOriginal("The Bigger Key"), Language.GetTranslationByOriginal("Assault Frame is able to break down doors with advanced locks."), 0, 0, 0, 0, 56, 0, -1);
		vanguard_II = new Technology(156, Language.GetTranslationByOriginal("Pneumatic Shield Buffer"), Language.GetTranslationByOriginal("20% increased block amount for Vanguards."), 0, 0, 0, 0, 58, 0, -1);
		vanguard_III = new Technology(157, Language.GetTranslationByOriginal("Hardened Skin"), Language.GetTranslationByOriginal("25% extra HP for vanguards."), 0, 0, 0, 0, 60, 0, -1);
		vanguard_IV = new Technology(158, Language.GetTranslationByOriginal("Lateral Output Coupler"), Language.GetTranslationByOriginal("Vanguards gain an additional simultaneous tractor beam target."), 0, 0, 0, 0, 62, 0, -1);
		vanguard_V = new Technology(159, Language.GetTranslationByOriginal("Overhead Output Coupler"), Language.GetTranslationByOriginal("Vanguards gain an additional simultaneous tractor beam target."), 0, 0, 0, 0, 64, 0, -1);
		vanguard_VI = new Technology(160, Language.GetTranslationByOriginal("Graviton Flux Intensifier"), Language.GetTranslationByOriginal("Tractor beam duration increased by 100%."), 0, 0, 0, 0, 66, 0, -1);
		vanguard_VII = new Technology(161, Language.GetTranslationByOriginal("Gravitonal Cell Migration"), Language.GetTranslationByOriginal("Tractor beam transfers part of the beam targets health to vanguard over time. Beam is unable to transfer health from enemies whose health is below 35%."), 0, 0, 0, 0, 68, 0, -1);
		vanguard_VIII = new Technology(162, Language.GetTranslationByOriginal("Enhanced Muscle Recovery"), Language.GetTranslationByOriginal("Vanguards are able to dash twice as often."), 0, 0, 0, 0, 70, 0, -1);
		vanguard_IX = new Technology(163, Language.GetTranslationByOriginal("Melee Auto-Retaliator"), Language.GetTranslationByOriginal("Vanguard has a chance to retaliate when hit with melee attacks. Chance is scaled by weapon attack rate."), 0, 0, 0, 0, 72, 0, -1);
		// Shorter calls leave out trailing requirements, which default to 0 (preq -1).
		marine_I = new Technology(164, Language.GetTranslationByOriginal("Perspective Transmission System"), Language.GetTranslationByOriginal("Marines gain an ability to also consume sniper's aim effects to use their abilities."), 0, 50);
		// Passing only one number after the leading 0 fills the first column with 52 and leaves
		// the rest at their defaults, as noted above.
		marine_II = new Technology(165, Language.GetTranslationByOriginal("Intracranial Combo Assister"), Language.GetTranslationByOriginal("Marines generate strike combinations 25% faster."), 0, 52);
		marine_III = new Technology(166, Language.GetTranslationByOriginal("Isochronous Momentum Persistor"), Language.GetTranslationByOriginal("Marines are able to transfer strike combinations to the next target the marine hits within 3s."), 0, 54);
		marine_IV = new Technology(167, Language.GetTranslationByOriginal("Plasmic Paroxysm"), Language.GetTranslationByOriginal("Overload shots gain splash damage effect dealing damage to nearby enemies."), 0, 56);
		marine_V = new Technology(168, Language.GetTranslationByOriginal("Overwhelming Strikes"), Language.GetTranslationByOriginal("Dualt Strike causes the enemy to be overwhelmed decreasing it's speed, movement speed and attack rate by 10% per overwhelmed effect. Stacks up to 5 times."), 0, 58);
		marine_VI = new Technology(169, Language.GetTranslationByOriginal("Turbochromatic Crush Magnifier"), Language.GetTranslationByOriginal("Crushing Blow applies effect on the target which increases damage received by the target by 5%. Effect stacks up to 10 times."), 0, 60);
		marine_VII = new Technology(170, Language.GetTranslationByOriginal("Impulse Powered Interruption System"), Language.GetTranslationByOriginal("Dual Strike and Crushing Blow interrupts enemy tool/ability usage and reloading."), 0, 62);
		marine_VIII = new Technology(171, Language.GetTranslationByOriginal("Xenological Melee Training"), Language.GetTranslationByOriginal("Marines gain +15% damage with melee weapons."), 0, 64);
		marine_IX = new Technology(172, Language.GetTranslationByOriginal("Advanced Ranged Weapon Training"), Language.GetTranslationByOriginal("Marines gain +15% damage with ranged weapons."), 0, 66);
		marine_X = new Technology(173, Language.GetTranslationByOriginal("Pantemporal Acceleration Field"), Language.GetTranslationByOriginal("Battle Frenzy also increases attack/fire rate by 20%."), 0, 68);
		marine_XI = new Technology(174, Language.GetTranslationByOriginal("Terror Projections"), Language.GetTranslationByOriginal("Battle Frenzy will fear nearby enemies when used."), 0, 70);
		marine_XII = new Technology(175, Language.GetTranslationByOriginal("Temporal Illusions"), Language.GetTranslationByOriginal("Suppressive fire decreases movement speed and ability/tool usage times and increases reload times of enemies in front of the marine."), 0, 72);
		marine_XIII = new Technology(176, Language.GetTranslationByOriginal("Customizable Armor Plates"), Language.GetTranslationByOriginal("Marines gain 20% more armor from all equipment."), 0, 74);
		// Three numbers after the description place the value in the second column, which all
		// scout entries use.
		scout_I = new Technology(177, Language.GetTranslationByOriginal("Strategic Structure Scanners"), Language.GetTranslationByOriginal("Scouts are able reveal contents of nearby rooms even if doors are closed."), 0, 0, 40);
		scout_II = new Technology(178, Language.GetTranslationByOriginal("Turbofluctuator Resonance Feedback"), Language.GetTranslationByOriginal("Scouts are able to see stealthed enemies."), 0, 0, 42);
		scout_III = new Technology(179, Language.GetTranslationByOriginal("Neuron Iterference Field"), Language.GetTranslationByOriginal("Tranquilizer dart makes it impossible to use abilities, tools and to be able to releoad inside an area around the target."), 0, 0, 44);
		scout_IV = new Technology(180, Language.GetTranslationByOriginal("Vital Organ Targetting"), Language.GetTranslationByOriginal("Scout deals 100% more damage to enemies with less than 20% hp."), 0, 0, 46);
		scout_V = new Technology(181, Language.GetTranslationByOriginal("Anxiolytic Grip Attachment"), Language.GetTranslationByOriginal("Scouts are able to gain sniper's aim effect 15% faster."), 0, 0, 48);
		scout_VI = new Technology(182, Language.GetTranslationByOriginal("Double-Coiled Holocrystal Grating"), Language.GetTranslationByOriginal("Holoprojectors are able to generate an extra hologram."), 0, 0, 50);
		scout_XV = new Technology(183, Language.GetTranslationByOriginal("Dichroic Holocrystal Grating"), Language.GetTranslationByOriginal("Holoprojectors are able to generate an extra hologram."), 0, 0, 52);
		scout_VII = new Technology(184, Language.GetTranslationByOriginal("Persistent Holonimations"), Language.GetTranslationByOriginal("Holoprojector's holograms have 100% more health."), 0, 0, 54);
		scout_VIII = new Technology(185, Language.GetTranslationByOriginal("Rebound Visualizator"), Language.GetTranslationByOriginal("Assasinate can ricochet to one extra target and deal 50% of the original ability damage."), 0, 0, 56);
		scout_XVI = new Technology(186, Language.GetTranslationByOriginal("Improved Rebound Calculations"), Language.GetTranslationByOriginal("Assassinate can ricochet up to two extra targets dealing 66% and 33% damage of the original ability damage to the targets."), 0, 0, 58);
		scout_IX = new Technology(187, Language.GetTranslationByOriginal("Sniper Weaponry Specialization"), Language.GetTranslationByOriginal("Scouts deal 15% extra damage with two-handed guns."), 0, 0, 60);
		scout_X = new Technology(188, Language.GetTranslationByOriginal("Biocidal Viral Vector"), Language.GetTranslationByOriginal("Biocidal suppressor afflicts the target with a virulent disease which spreads to nearby enemies before dissipating. Does 25% of weapon's damage per second and lowers effectiveness of heals by 50%."), 0, 0, 62);
		scout_XI = new Technology(189, Language.GetTranslationByOriginal("Cloaking Field Magnifier"), Language.GetTranslationByOriginal("Scout's cloaking device affects the whole landing party."), 0, 0, 64);
		scout_XII = new Technology(190, Language.GetTranslationByOriginal("Intensified Sniper's Focus"), Language.GetTranslationByOriginal("Scouts gain +15% damage when no enemies close by."), 0, 0, 66);
		scout_XIII = new Technology(191, Language.GetTranslationByOriginal("Orbital Neutron Beam"), Language.GetTranslationByOriginal("Target marker gains active use: Orbital Beam. Requires Armory ship module to be used."), 0, 0, 68);
		scout_XIV = new Technology(192, "scout_XIV", Language.GetTranslationByOriginal("Scouts are able to also use Strike Combination stacks to activate Assassinate ability."), 0, 0, 70);
		// Medic entries fill the third column by giving four numbers after the description.
		medic_I = new Technology(193, Language.GetTranslationByOriginal("Channeled Aggressions"), Language.GetTranslationByOriginal("When medics shoot they have a chance to heal nearby crew members. The chance depends on weapon speed."), 0, 0, 0, 36);
		medic_II = new Technology(194, "medic_II", Language.GetTranslationByOriginal("Instead of a damage reduction field Pain Suppression will clear all status effects from crew members inside an area."), 0, 0, 0, 38);
		medic_III = new Technology(195, Language.GetTranslationByOriginal("Resurrection Pulse"), Language.GetTranslationByOriginal("Defibrillators are able to resurrect all dead crew members simultaneously."), 0, 0, 0, 40);
		medic_IV = new Technology(196, Language.GetTranslationByOriginal("Intergalactic Medical Emblem"), Language.GetTranslationByOriginal("Medics generate 15% less threat."), 0, 0, 0, 42);
		medic_XI = new Technology(197, Language.GetTranslationByOriginal("Benevolent Habitus"), Language.GetTranslationByOriginal("Medics generate 15% less threat."), 0, 0, 0, 44);
		medic_V = new Technology(198, Language.GetTranslationByOriginal("Combat Recovery Field"), Language.GetTranslationByOriginal("Defibrillator creates a small damage reduction field for the resurrected crew member to mend his moves in before resuming combat."), 0, 0, 0, 46);
		medic_VII = new Technology(199, Language.GetTranslationByOriginal("Constructive Suppresion Processes"), Language.GetTranslationByOriginal("If target of pain suppression gets hit it's instantly healed by 1% max health."), 0, 0, 0, 48);
		medic_VIII = new Technology(200, Language.GetTranslationByOriginal("Rejuvenating Presence"), Language.GetTranslationByOriginal("Medics constantly heal nearby crew members by a small amount."), 0, 0, 0, 50);
		medic_IX = new Technology(201, Language.GetTranslationByOriginal("Personalized Encouragements"), Language.GetTranslationByOriginal("Calming whispers refreshes cool downs of abilities inside an area."), 0, 0, 0, 52);
		medic_XII = new Technology(202, Language.GetTranslationByOriginal("Rapid Treatment Models"), Language.GetTranslationByOriginal("Medics gain +10% to all healing done."), 0, 0, 0, 54);
		medic_X = new Technology(203, Language.GetTranslationByOriginal("Advanced Treatment Targetting"), Language.GetTranslationByOriginal("Medics gain +10% to all healing done."), 0, 0, 0, 56);
		// Engineer entries, and general_I to general_VII after them, fill the fifth column with
		// six numbers and no explicit prerequisite.
		engineer_I = new Technology(204, Language.GetTranslationByOriginal("Knock Out Gas Cocktail"), Language.GetTranslationByOriginal("Smoke bomb puts enemies to sleep when they are inside the smoke screen."), 0, 0, 0, 0, 0, 32);
		engineer_II = new Technology(205, Language.GetTranslationByOriginal("Vesicant Additives"), Language.GetTranslationByOriginal("Smoke bomb poisons enemies caught inside the smoke."), 0, 0, 0, 0, 0, 34);
		engineer_III = new Technology(206, "engineer_III", Language.GetTranslationByOriginal("Engineers are able to locate hidden traps and turrets from a short distance."), 0, 0, 0, 0, 0, 36);
		engineer_IV = new Technology(207, Language.GetTranslationByOriginal("Flame Thrower Turret"), Language.GetTranslationByOriginal("Gives MultiTurrets a new mode: Flame Thrower Turret, sets nearby enemies on fire."), 0, 0, 0, 0, 0, 38);
		engineer_V = new Technology(208, Language.GetTranslationByOriginal("Anti-Air Turret"), Language.GetTranslationByOriginal("Gives MultiTurrets a new mode: Anti-Air Turret, deals 50% more damage to and has 20% better chance to hit airborne enemies. Priorizes flying enemies when choosing a target."), 0, 0, 0, 0, 0, 40);
		engineer_XIII = new Technology(209, Language.GetTranslationByOriginal("Rocket Turret"), Language.GetTranslationByOriginal("Gives MultiTurrets a new mode: Rocket Turret, which deals area damage upon impact."), 0, 0, 0, 0, 0, 42);
		engineer_XVIII = new Technology(210, Language.GetTranslationByOriginal("Air Blast Turret"), Language.GetTranslationByOriginal("Gives MultiTurrets a new mode: Air Blast Turret, throws enemies back in 2 second intervals."), 0, 0, 0, 0, 0, 44);
		thermalGoggles = new Technology(211, Language.GetTranslationByOriginal("Thermal Goggles"), Language.GetTranslationByOriginal("Crew members can shoot from inside smoke bomb's smoke cover."), 0, 0, 0, 0, 0, 46);
		engineer_VIII = new Technology(212, Language.GetTranslationByOriginal("Taunt Bot"), Language.GetTranslationByOriginal("Gives MultiBots a new mode: Taunt Bot which taunts nearby enemies to attack it every 1.5 seconds."), 0, 0, 0, 0, 0, 48);
		engineer_IX = new Technology(213, Language.GetTranslationByOriginal("Heal Bot"), Language.GetTranslationByOriginal("Gives MultiBots a new mode: Heal Bot which slowly heals nearby crew members."), 0, 0, 0, 0, 0, 50);
		engineer_X = new Technology(214, Language.GetTranslationByOriginal("Vacuum Bot"), Language.GetTranslationByOriginal("Gives MultiBots a new mode: Vacuum Bot sucks nearby enemies towards the bot without generating threat."), 0, 0, 0, 0, 0, 52);
		engineer_XI = new Technology(215, Language.GetTranslationByOriginal("Locomotion Inhibitor"), Language.GetTranslationByOriginal("MultiBot's slow mode is able to prevent one enemy from moving in addition to its slowing area effect."), 0, 0, 0, 0, 0, 54);
		jetpack = new Technology(216, Language.GetTranslationByOriginal("Jetpack"), Language.GetTranslationByOriginal("Allows engineers to fly above the ground."), 0, 0, 0, 0, 0, 56);
		engineer_XX = new Technology(217, Language.GetTranslationByOriginal("Optimized Automaton Blueprints"), Language.GetTranslationByOriginal("Turrets and drones deal 20% more damage."), 0, 0, 0, 0, 0, 58);
		engineer_XIV = new Technology(218, Language.GetTranslationByOriginal("Expeditious Unfolding"), Language.GetTranslationByOriginal("50% faster turret deployment."), 0, 0, 0, 0, 0, 60);
		mechanoArm = new Technology(219, Language.GetTranslationByOriginal("MechanoArm"), Language.GetTranslationByOriginal("Special and projectile weapons have 30% weight reduction for engineers."), 0, 0, 0, 0, 0, 62);
		engineer_XVI = new Technology(220, Language.GetTranslationByOriginal("Heavy Mechanism Assist"), Language.GetTranslationByOriginal("Engineers have 20% faster reload times and attack rate for special and projectile weapons."), 0, 0, 0, 0, 0, 64);
		engineer_XVII = new Technology(221, Language.GetTranslationByOriginal("Memory Nullifier"), Language.GetTranslationByOriginal("EMP grenade will cause agnosia to non-mechanical targets."), 0, 0, 0, 0, 0, 66);
		general_I = new Technology(222, Language.GetTranslationByOriginal("Improved Cloning Fluids"), Language.GetTranslationByOriginal("Cloning sickness penalty duration decreased by 33%."), 0, 0, 0, 0, 0, 68);
		general_II = new Technology(223, Language.GetTranslationByOriginal("Unconventional Subspace Maneuvers"), Language.GetTranslationByOriginal("Hostile ship encounters less frequent."), 0, 0, 0, 0, 0, 70);
		general_III = new Technology(224, Language.GetTranslationByOriginal("Pangalactic Threat Evaluation System"), Language.GetTranslationByOriginal("Random ship encounters less dangerous."), 0, 0, 0, 0, 0, 72);
		general_IV = new Technology(225, Language.GetTranslationByOriginal("Quark Level Replication"), Language.GetTranslationByOriginal("Replication failure rates decreased and you have a small chance of replicating artifact quality items."), 0, 0, 0, 0, 0, 74);
		general_V = new Technology(226, "general_V", Language.GetTranslationByOriginal("Trap duration increased by 100%."), 0, 0, 0, 0, 0, 76);
		general_VI = new Technology(227, Language.GetTranslationByOriginal("Medical Supply Capacity Increase"), Language.GetTranslationByOriginal("You are able to carry 10 med kits per mission."), 0, 0, 0, 0, 0, 78);
		general_VII = new Technology(228, Language.GetTranslationByOriginal("Transportation Stream Intensifier"), Language.GetTranslationByOriginal("Ship transportation radius increased by one square parsec."), 0, 0, 0, 0, 0, 80);
		// From general_VIII the general entries switch to the full argument list, with their value
		// in the third column.
		general_VIII = new Technology(229, Language.GetTranslationByOriginal("Improved Regenerative Polymers"), Language.GetTranslationByOriginal("Hyper Wound Gel heals target for 80% instead of 50%."), 0, 0, 0, 58, 0, 0, -1);
		general_IX = new Technology(230, Language.GetTranslationByOriginal("Subspace Pocket"), Language.GetTranslationByOriginal("Unimag Turbo overloads the weapon with 15% more ammo with minimum of 1 bonus ammunition."), 0, 0, 0, 60, 0, 0, -1);
		combatTeleporter = new Technology(231, Language.GetTranslationByOriginal("Combat Teleporter"), Language.GetTranslationByOriginal("Permanent consumable which can be used up to 5 times per mission to teleport a character to another position on the map."), 0, 0, 0, 62, 0, 0, -1);
		general_XI = new Technology(232, Language.GetTranslationByOriginal("Drone Attack Squad"), Language.GetTranslationByOriginal("Transport swarm (10) of attack drones from ship to combat. Can be used once per mission."), 0, 0, 0, 64, 0, 0, -1);
		general_XII = new Technology(233, Language.GetTranslationByOriginal("Air Strike"), Language.GetTranslationByOriginal("Call down air strike from the orbit. Permanent consumable which can used once per combat."), 0, 0, 0, 66, 0, 0, -1);
		// Id 234 is skipped. The remaining entries, 235 to 240, are the highest ids, so the last
		// of them sets maxTechID.
		general_XV = new Technology(235, Language.GetTranslationByOriginal("Matter Waveform Storage"), Language.GetTranslationByOriginal("Crew transportation matter cost reduced by map completion percentage."), 0, 0, 0, 70, 0, 0, -1);
		// Id 236 belongs to a scout entry placed among the general ones; its second-column value
		// of 100 is the largest scout value.
		scout_XVII = new Technology(236, Language.GetTranslationByOriginal("Augmented Holonimation Correllator"), Language.GetTranslationByOriginal("Hologram damage increased by 30%."), 0, 0, 100);
		vanguard_XI = new Technology(237, Language.GetTranslationByOriginal("Robofortified Frame"), Language.GetTranslationByOriginal("Equipping assault frame will increase armor by 20% and block chance by 25%."), 0, 0, 0, 0, 100, 0, -1);
		general_XIII = new Technology(238, Language.GetTranslationByOriginal("Heat Absorbing Drone Casing"), Language.GetTranslationByOriginal("Drones absorb 50% of the fire dmg done to them."), 0, 0, 0, 98, 0, 0, -1);
		// Shares the value 54 with medic_XII; equal values in a column are allowed.
		medic_XIII = new Technology(239, Language.GetTranslationByOriginal("Battle Medic Training"), Language.GetTranslationByOriginal("Damage reduction from medic tools decreased to 40% from 75%."), 0, 0, 0, 54);
		marine_XIV = new Technology(240, Language.GetTranslationByOriginal("Deadly Salutes"), Language.GetTranslationByOriginal("Grenade damage +30%. Grenades afflict enemies with intense tinnitus confusing enemies for 4s in random intervals."), 0, 74);

		// Sets Unity's global random state, not a tree-local one. Any random call anywhere in the
		// game after a tree is created starts from this seed, and creating a remote player's tree
		// reseeds it too.
		UnityEngine.Random.seed = seed;

		// Built only after all technologies exist, so the bit count equals the highest registered
		// id. If nothing had registered, the size would be 0.
		techStateArray = new BitField((uint)maxTechID);

		// Closes the registration window, so a later stray RegisterTechnology call cannot add into
		// this tree.
		current = null;
	}

	/// <summary>
	/// Returns the seed the tree was built with. For the local tree this is the seed of the first
	/// Create call, since later calls reuse that tree.
	/// </summary>
	public int seed
	{
		get { return treeSeed; }
	}

	/// <summary>
	/// The bits SetTechState writes, indexed by arrayIndex; RestoreTechStates accepts a BitField in
	/// this same layout.
	/// </summary>
	public BitField techStates
	{
		get { return techStateArray; }
	}

	/// <summary>
	/// Adds to the tree under construction (current), not necessarily to this. The list append
	/// comes before the duplicate checks, so a clashing entry still lands in techList.
	/// </summary>
	public void RegisterTechnology(Technology tech)
	{
		current.techList.Add(tech);

		// A slot already filled means two technologies share an arrayIndex. The error names both,
		// and the earlier one keeps the slot.
		if(current.techArray[tech.arrayIndex] != null)
		{
			Debug.LogError("Technology ID conflict (ID " + tech.id + ") - conflicting technologies: " + tech.name + ", " + current.techArray[tech.arrayIndex].name);
		}
		else
		{
			current.techArray[tech.arrayIndex] = tech;
		}

		// A duplicate id is logged and rejected, so the dictionary keeps the first technology
		// registered with that id.
		if(current.technologyIDdict.ContainsKey(tech.id))
		{
			Debug.LogError(tech.id + " on jo dictissä! " + current.technologyIDdict[tech.id].name + ":lla. tämä yritti tunkea tilalle: " + tech.name);
		}
		else
		{
			current.technologyIDdict.Add(tech.id, tech);
		}

		// Updated on this, not current. Inside the constructor they are the same object, so the
		// running maximum ends up on the tree being built.
		if(tech.id > maxTechID)
		{
			maxTechID = tech.id;
		}
	}

    /// <summary>
    /// Returns the local tree for a null or local player, creating it on first use, or a new tree
    /// for a remote player. Worked case: Create(7) then Create(9) both return the same tree, whose
    /// seed stays 7.
    /// </summary>
    public static TechTree Create(int seed, NetPlayer player = null)
	{
		// The slot table is allocated lazily, so the first call for any player sets up four empty
		// slots.
		if(playerTechTrees == null)
		{
			playerTechTrees = new TechTree[4];
		}

		TechTree tree = null;

		// A null player means single-player or a caller with no player object, and is treated the
		// same as the local player.
		if(player == null || player.local)
		{
			// The local tree is built only once per session; DestroyAll is what allows a fresh
			// one.
			if(localTechTree == null)
			{
				Debug.Log("TechTree local created.");
				localTechTree = new TechTree(seed);
			}
			// Registering the local player in its id slot lets GetPlayerTechTree and
			// AnyPlayerAchieved reach it through the player list.
			if(player != null) {
				playerTechTrees[player.id] = localTechTree;
			}
			tree = localTechTree;
		}
		else
		{
			// Each call for a remote player builds a new tree and overwrites that player's slot,
			// dropping any earlier tree stored there.
			tree = new TechTree(seed);
			playerTechTrees[player.id] = tree;
		}
		
		return tree;
	}

	// For when game session ends.
	static public void DestroyAll()
	{
		// Dropping the static references lets the trees be garbage collected. Afterwards local,
		// host and GetPlayerTechTree return null until Create runs again. Clearing the event
		// detaches every subscriber at once.
		playerTechTrees = null;
		localTechTree = null;
		OnAchieveNewTechnology = null;
		Debug.Log("TechTree local destoyed.");
	}

	/// <summary>
	/// Runs only when the garbage collector finalizes a tree, which can be well after DestroyAll,
	/// so this log does not mark the moment of the reset.
	/// </summary>
	~TechTree()
	{
		Debug.Log("Techtree was destroyed.");
	}

	/// <summary>
	/// Resolves a NetPlayer to its tree, the same way host does for the host player.
	/// </summary>
	static public TechTree GetPlayerTechTree(NetPlayer player)
	{
		// No table means Create has not run since the session began or DestroyAll has run, so no
		// tree exists at all.
		if(playerTechTrees == null) { return null; }
		// Remote players read their own slot, which is null if Create was never called for them. A
		// null or local player gets localTechTree.
		return (player != null && !player.local)
		? playerTechTrees[player.id]
		: localTechTree;
	}

	/// <summary>
	/// Looks the technology up by id in each tree, so the Technology passed in may come from any
	/// player's tree.
	/// </summary>
	static public bool AnyPlayerAchieved(Technology tech)
	{
        // Outside multiplayer only the local tree is checked. The dictionary indexer throws
        // KeyNotFoundException if the id is not registered.
        if (!MonoSingletonMultiScene<NetworkManager>.instance.isInMultiplayer)
        {
            return localTechTree.getTechByID[tech.id].achieved;
        }

		// Every listed player must already have a tree from Create; otherwise GetPlayerTechTree
		// returns null for that player.
		foreach(NetPlayer player in MonoSingletonMultiScene<NetworkManager>.instance.peer.playerList)
		{
			// Stops at the first player whose copy is achieved; false only when no player in the
			// list has it.
			if(GetPlayerTechTree(player).getTechByID[tech.id].achieved)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// These five properties return the fixed fields declared above, so each is 1.
	/// </summary>
	public int chemistryLevel { get { return chemLevel; } }
	public int sociologyLevel { get { return socLevel; } }
	public int biologyLevel { get { return bioLevel; } }
	public int physicsLevel { get { return phyLevel; } }
	public int informationLevel { get { return itLevel; } }
	/// <summary>
	/// Counts every achieved entry in techList, including id 85, unlike NewTotalLevel.
	/// </summary>
	public int totalLevel
    {
        // FindAll builds a new list on every read just to take its count, so the cost grows with
        // the number of technologies each time.
        get { return techList.FindAll(t => t.achieved).Count; }
    }

    /// <summary>
    /// Achieved count without the cloning-chamber technology, id 85. Tier gating and research costs
    /// use this count. Example: 13 achieved including id 85 gives 12.
    /// </summary>
    public int NewTotalLevel
    {
        get
        {
            int count = 0;
            foreach(Technology tech in techList) {
                // Excluding id 85 here matches the reset, which leaves id 85 achieved; the count
                // and the refund agree on what was paid for.
                if(tech.achieved && tech.id != 85) {
                    count += 1;
                }
            }

            return count;
        }
    }

	/// <summary>
	/// Exposes the 256-slot array itself, so empty slots read as null and a caller can write into
	/// it.
	/// </summary>
	public Technology[] technologies
	{
		get { return techArray; }
	}

	/// <summary>
	/// The id-keyed dictionary itself, not a copy; indexing a missing id throws rather than
	/// returning null.
	/// </summary>
	public Dictionary<int, Technology> getTechByID
	{
		get { return technologyIDdict; }
	}

	/// <summary>
	/// Linear search by name in registration order; the first match wins if names repeat.
	/// </summary>
	public Technology GetTechnology(string techName)
	{
		foreach(Technology t in techList)
		{
			// Names were built from translated strings, so a lookup by name matches only the text
			// of the language active when the tree was built.
			if(t.name == techName)
			{
				return t;
			}
		}

		// A miss is logged and returns null, so callers must check the result.
		Debug.Log("No tech found by name "+techName); 
		return null;
	}

	/// <summary>
	/// Records one technology's state in this tree's bit field and announces gains. Internal, so
	/// only code in this assembly can change state this way.
	/// </summary>
	internal void SetTechState(Technology tech, bool achieved)
	{
		// The bit is addressed by arrayIndex. If it lies beyond the bit field's size, the
		// behaviour is whatever BitField does for such an index.
		techStateArray[tech.arrayIndex] = achieved;

		// Only gains are announced. Clearing a state, as during a reset, updates the bit without
		// notifying subscribers.
		if(OnAchieveNewTechnology != null && achieved)
		{
			// Passes the technology registered in that slot; after a slot conflict this is the
			// earlier registration, not necessarily the object given.
			OnAchieveNewTechnology(this, techArray[tech.arrayIndex]);
		}
	}

	/// <summary>
	/// Reapplies a saved bit field through each technology's SetAchieved, so achieved and cleared
	/// states pass through whatever that method does.
	/// </summary>
	public void RestoreTechStates(BitField states)
	{
		// Walks the incoming field's length, which may be longer or shorter than this tree's.
		for(uint i = 0; i < states.size; i++)
		{
			// Skips bits past this tree's own size and slots with no registered technology, so a
			// saved field from a tree with more entries does not index past the data.
			if(i < techStateArray.size && techArray[i] != null)
			{
				// Every surviving bit is applied, false included, so restoring also clears
				// technologies that the saved state marks as not achieved.
				techArray[i].SetAchieved(states[i], true);
			}
		}
	}

	/// <summary>
	/// True when enough technologies, id 85 aside, are achieved. Example: tier 3 needs 12, so 12
	/// achieved passes and 11 fails. Tier 1 or below always passes.
	/// </summary>
	public bool IsTierAvailable(int tier)
	{
		// TierUnlockAmount is a per-tier step, so the requirement rises linearly with tier.
		return NewTotalLevel >= (tier - 1) * TechTree.TierUnlockAmount;
	}

	/// <summary>
	/// Builds the message shown for a locked tier, using the same threshold as IsTierAvailable.
	/// </summary>
	public string GetTierUnavailableExplanation(int tier)
	{
		// Total technologies tier requires; for tier 4 that is 18.
		int tierTechAmount = (tier - 1) * TechTree.TierUnlockAmount;

		// Shortfall against the current count. Example: tier 4 with 15 achieved leaves 3.
		int techsNeeded = tierTechAmount - NewTotalLevel;
		// Zero or negative means the tier is already open, so the method returns the unlocked
		// message.
		if(techsNeeded > 0)
		{
			string techAmountExplanation = string.Format(Language.GetTranslationByOriginal("Unlock {0} more technologies to activate this ability!"), techsNeeded);
			// Both texts are formatted before one is chosen. The singular template takes the count
			// argument too, which string.Format ignores when the template has no placeholder.
			string techNotEnoughExplanation = string.Format(Language.GetTranslationByOriginal("Unlock 1 more technology to activate this ability!"), techsNeeded);

			// The plural text for two or more, the singular one for exactly one.
			return techsNeeded > 1 ? techAmountExplanation : techNotEnoughExplanation;

		}
		else
		{
			// This text is returned as written, without passing through the translation lookup.
			return "This ability already unlocked!";
		}
	}

    /// <summary>
    /// Cost of buying the technology at a given purchase level; it uses the chemistry formula for
    /// every level.
    /// </summary>
    public int GetTechCost(int level)
    {
        return GetChemistryCost(level);
    }

    /// <summary>
    /// Grows roughly with the square of level, plus a second term that is truncated to an integer
    /// and added in steps of 100.
    /// </summary>
    public int GetChemistryCost(int level)
    {
        // Level 1: 0 + 100 * (int)(1 / (0 + 1) - 1) + 100 = 100. Level 2: 200, and 4 / 15.78 - 1
        // is about -0.75, which truncates to 0, giving 300. Level 3 gives 700. The middle term
        // stays 0 through level 10, which costs 9100; at level 11 it reaches 100, for a total of
        // 11200.
        return level * (level - 1) * 100 + 100 * (int)(level * level / ((Mathf.Log(level, 1.048f)) + 1) - 1) + 100;
    }

    /// <summary>
    /// Works on TechTree.local whatever instance it is called on. It refunds the cost of every paid
    /// level, clears the paid technologies and returns the refunded amount.
    /// </summary>
    public int ResetTreeAndRefundResearchPoints()
    {
        // The count must be read before anything is cleared; after the loop below it would be 0
        // and the refund nothing.
        int level = TechTree.local.NewTotalLevel;
        int cost = 0;

        // Sums the cost of levels N down to 1. Example: 3 achieved gives 700 + 300 + 100 = 1100
        // points.
        for (int t = level; t > 0; t--)
        {
            cost += TechTree.local.GetTechCost(t);
        }

        // Clears every technology in registration order, including entries whose slot or id lost a
        // conflict.
        foreach(Technology tech in TechTree.local.techList)
        {
            // Id 85 was not counted in the refund and is not cleared, so it stays achieved after a
            // reset.
            if (tech.id != 85)
            {
                tech.SetAchieved(false, true);
            }
        }
        // Credit is given only after all states are cleared, so the refund arrives at a point
        // where no paid technology remains achieved.
        Singleton<ResearchManager>.instance.AddResearchPoints(cost);
        // Refreshes the science lab's bundles after the reset; the screen's static instance must
        // exist when this runs.
        ScienceLabScreen.instance.ResetBundles();

        // Returns the refunded amount, which is 0 when nothing besides id 85 was achieved.
        return cost;
    }
}
