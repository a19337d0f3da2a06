/*
 * Maintains an editable list of procedure settings in the inherited Procedure array, with
 * NumberOfProcedure as the live count and PointOfProcedure as the cursor that each editing method
 * reads or moves. The editing methods move data between slots with VpProcSt.Copy, so array
 * elements stay where they are and this class only ever grows the array. The Default family fills
 * a VpProcSt with named integer parameters and named four-value table parameters, each stored in
 * three columns. Default then derives byte lookup rows in TableExpand from those table parameters.
 * LoadSourceCore reads a file into Argument, applies defaults to every procedure and then
 * overwrites them with stored keys; SaveSource writes the same key layout back, and
 * DevelopConvertTable and InitRequest recompute derived data over the whole list.
 */
using System;
using BRANENO.Lib.Table;
using BRANENO.Lib.MathEx;
using BRANENO.Lib.File;
using BRANENO.Lib.Argument;

namespace BRANENO.Vp.Proc {
	/// <summary>
	/// Adds list editing, per-procedure defaults and file load and save on top of the state held in
	/// VpProcManager. Every method here works on the inherited Procedure, NumberOfProcedure,
	/// PointOfProcedure, Header, NameProc and CodeProc members, or on the shared Argument store.
	/// </summary>
	public class VpProcEditor:VpProcManager {
		/// <summary>各手続きの設定パラメータ
		/// </summary>
		public CoreArgument				Argument=new CoreArgument();
		/// <summary>
		/// Overwrites the slot under the cursor with the contents of param. The cursor must already
		/// index an existing element of Procedure, and neither the count nor the cursor changes.
		/// </summary>
		public void		Set(VpProcSt param) {
			Procedure[PointOfProcedure].Copy(param);}
		/// <summary>
		/// Appends param as the new last procedure and moves the cursor onto it. Del only lowers
		/// the count, so the slot at the new count may already hold an old VpProcSt; that slot is
		/// reused and overwritten by Copy rather than replaced.
		/// </summary>
		public void		Add(VpProcSt param) {
			NumberOfProcedure++;
			// The array grows by exactly one element, and only when the new count exceeds its
			// length. The fresh element is constructed here so that the Copy below has an object
			// to write into.
			if(NumberOfProcedure>Procedure.Length) {
				Array.Resize<VpProcSt>(ref Procedure,NumberOfProcedure);
				Procedure[NumberOfProcedure-1]=new VpProcSt();}
			// The cursor follows the appended entry, so a Set right after Add edits that entry.
			PointOfProcedure=NumberOfProcedure-1;
			Procedure[PointOfProcedure].Copy(param);}
		/// <summary>
		/// Inserts param at the cursor, pushes the current entry and everything after it one slot
		/// toward the end, and leaves the cursor on the inserted entry. Example with A,B,C and the
		/// cursor at 1: the count becomes 4, slot 3 takes C, slot 2 takes B and slot 1 takes param,
		/// giving A,param,B,C.
		/// </summary>
		public void		Insert(VpProcSt param) {
			NumberOfProcedure++;
			// Growth works as in Add, one slot at a time, so the shift loop below always has a
			// last slot to copy into.
			if(NumberOfProcedure>Procedure.Length) {
				Array.Resize<VpProcSt>(ref Procedure,NumberOfProcedure);
				Procedure[NumberOfProcedure-1]=new VpProcSt();}
			// Limits the cursor to 0..NumberOfProcedure-1 before it is used as the insertion
			// point. A cursor outside the list, such as one left after deleting entries, therefore
			// still yields a valid slot.
			CoreMath.MinMaxLimit(ref PointOfProcedure,0,NumberOfProcedure-1);
			// The copies run from the end backwards so that each slot is read before it is
			// overwritten. Running forwards would spread the cursor entry over every later slot.
			for(int n=NumberOfProcedure-1;n>PointOfProcedure;n--) {
				Procedure[n].Copy(Procedure[n-1]);}
			Procedure[PointOfProcedure].Copy(param);}
		/// <summary>
		/// Removes the entry under the cursor by copying each later entry one slot toward the
		/// front, then lowers the count. The array length is left unchanged, and an empty list is
		/// left alone. Example with A,B,C,D and the cursor at 1: i is 2, slot 1 takes C, slot 2
		/// takes D, the count becomes 3 and the list reads A,C,D.
		/// </summary>
		public void		Del() {
			if(NumberOfProcedure>0) {
				int n;
				// i counts the entries after the cursor. It is 0 when the cursor is on the last
				// entry, and then only the count drops.
				int i=NumberOfProcedure-PointOfProcedure-1;
				if(i>0) {
					// This loop copies forwards, unlike the backward loop in Insert. Slot
					// PointOfProcedure+n+1 is read before a later iteration overwrites it, so each
					// entry moves exactly one place.
					for(n=0;n<i;n++) {
						Procedure[PointOfProcedure+n].Copy(Procedure[PointOfProcedure+n+1]);}
				}
				// The old last slot still holds its data after this, but it now lies beyond the
				// count; Add and Insert overwrite it when they reuse it.
				NumberOfProcedure--;
				// The cursor is bounded by the new last index through CoreMath.Min. Deleting the
				// last of four entries with the cursor at 3 moves the cursor to 2. A cursor in the
				// middle stays put and now sits on the entry that moved into its slot.
				PointOfProcedure=CoreMath.Min(NumberOfProcedure-1,PointOfProcedure);
			}
		}
		/// <summary>
		/// Swaps the entry under the cursor with the one before it and moves the cursor along, so
		/// repeated calls carry one entry toward the front. At slot 0 nothing changes.
		/// </summary>
		public void		Up() {
			// A scratch VpProcSt holds the previous entry during the three-step Copy swap, because
			// the slots themselves are never exchanged.
			VpProcSt	work=new VpProcSt();
			if(PointOfProcedure>0) {
				work.Copy(Procedure[PointOfProcedure-1]);
				Procedure[PointOfProcedure-1].Copy(Procedure[PointOfProcedure]);
				Procedure[PointOfProcedure].Copy(work);
				PointOfProcedure=PointOfProcedure-1;
			}
		}
		/// <summary>
		/// Mirror of Up: swaps the cursor entry with the next one and follows it. On the last entry
		/// the condition fails and nothing changes.
		/// </summary>
		public void		Down() {
			VpProcSt	work=new VpProcSt();
			// The test compares against NumberOfProcedure-1, so with a count of 0 it fails for any
			// cursor of -1 or more.
			if(PointOfProcedure<NumberOfProcedure-1) {
				work.Copy(Procedure[PointOfProcedure+1]);
				Procedure[PointOfProcedure+1].Copy(Procedure[PointOfProcedure]);
				Procedure[PointOfProcedure].Copy(work);
				PointOfProcedure=PointOfProcedure+1;
			}
		}
		/// <summary>指定コードから手続きの構造体データを返す。
		/// 現状ではコントロールの列挙だけです。
		/// </summary>
		/// <param name="index">手続きコード</param>
		/// <param name="param">構造体（パラメータ配列は初期化されているものとする）</param>
		public void		EnumProcType(int index,VpProcSt param) {
			// Maps a running index 0..14 to a procedure code from VpProcManager and its display
			// name. Only ProcedureCode and NameProc are written; the parameter arrays of param are
			// left untouched.
			switch(index) {
				case(0):	param.ProcedureCode=VpProcManager.PROC_AWARE;		param.NameProc="Aware";		break;
				case(1):	param.ProcedureCode=VpProcManager.PROC_COLOR;		param.NameProc="Color";		break;
				case(2):	param.ProcedureCode=VpProcManager.PROC_FORM;			param.NameProc="Form";		break;
				case(3):	param.ProcedureCode=VpProcManager.PROC_GROUND;		param.NameProc="Ground";	break;
				case(4):	param.ProcedureCode=VpProcManager.PROC_LOW;			param.NameProc="Low";		break;
				case(5):	param.ProcedureCode=VpProcManager.PROC_REGION;		param.NameProc="Region";	break;
				case(6):	param.ProcedureCode=VpProcManager.PROC_PLANE;		param.NameProc="Plane";		break;
				case(7):	param.ProcedureCode=VpProcManager.PROC_LINE;			param.NameProc="Line";		break;
				case(8):	param.ProcedureCode=VpProcManager.PROC_RENDER;		param.NameProc="Render";	break;
				case(9):	param.ProcedureCode=VpProcManager.PROC_BLOT;			param.NameProc="Blot";		break;
				case(10):	param.ProcedureCode=VpProcManager.PROC_FILTER;		param.NameProc="Filter";	break;
				case(11):	param.ProcedureCode=VpProcManager.PROC_BRUSH;		param.NameProc="Brush";		break;
				case(12):	param.ProcedureCode=VpProcManager.PROC_BRUSH_WIPE;	param.NameProc="BrushWipe";	break;
				case(13):	param.ProcedureCode=VpProcManager.PROC_BRUSH_TRACE;	param.NameProc="BrushTrace";break;
				case(14):	param.ProcedureCode=VpProcManager.PROC_DETAIL;		param.NameProc="Detail";	break;
				// Any index outside 0..14, such as 15 or -1, yields PROC_INVALID with the name
				// "invalid". A loop over indices can therefore stop at the first invalid result.
				default:	param.ProcedureCode=VpProcManager.PROC_INVALID;		param.NameProc="invalid";	break;
			}
		}
		/// <summary>指定した手続きの初期値を返す
		/// </summary>
		public void		Default(VpProcSt param) {
			// Expects param.ProcedureCode to be set already. The matching Default method fills the
			// parameters, and then the request columns and expansion rows are derived from column
			// 1 of each parameter. A code with no case leaves the name, counts and values as they
			// were, and the derivation loops still run over them.
			int		f,i;
			double	side,mid,pow,dim;
			CoreTable	ctable;
			// One CoreTable is reused for every table entry of this procedure, and its Tbl is read
			// after each curve call.
			ctable=new CoreTable();
			// 指定された手続きの初期値を入れる
			switch(param.ProcedureCode) {
				// Each Default method sets NameProc, NumberOfInt, NumberOfTable and the names,
				// categories and column values; the switch selects by code alone.
				case(VpProcManager.PROC_AWARE):	DefaultAware(param);break;
				case(VpProcManager.PROC_COLOR):	DefaultColor(param);break;
				case(VpProcManager.PROC_FORM):	DefaultForm(param);break;
				case(VpProcManager.PROC_GROUND):	DefaultGround(param);break;
				case(VpProcManager.PROC_LOW):	DefaultLow(param);break;
				case(VpProcManager.PROC_REGION):	DefaultRegion(param);break;
				case(VpProcManager.PROC_PLANE):	DefaultPlane(param);break;
				case(VpProcManager.PROC_LINE):	DefaultLine(param);break;
				case(VpProcManager.PROC_RENDER):	DefaultRender(param);break;
				case(VpProcManager.PROC_BLOT):	DefaultBlot(param);break;
				case(VpProcManager.PROC_FILTER):	DefaultFilter(param);break;
				case(VpProcManager.PROC_BRUSH):	DefaultBrush(param);break;
				case(VpProcManager.PROC_BRUSH_WIPE):	DefaultBrushWipe(param);break;
				case(VpProcManager.PROC_BRUSH_TRACE):	DefaultBrushTrace(param);break;
				case(VpProcManager.PROC_DETAIL):	DefaultDetail(param);break;
			}
			// リクエストを設定
			for(f=0;f<param.NumberOfInt;f++) {
				// An integer parameter in category 0 is set only in column 1 by the Default
				// methods, and this copies that value into columns 0 and 2 so that all three
				// agree. For Ground's "Type", whose column 1 is 2, columns 0 and 2 also become 2.
				// Parameters of any other category keep their three separately set columns.
				if(param.CategoryInt[f]==0) {
					param.ParamInt[f,0]=param.ParamInt[f,2]=param.ParamInt[f,1];}
			}
			// For each table, category 0 gets its four column-1 values copied into columns 0 and 2
			// and an identity expansion. Every other category gets a curve built from its column-1
			// values. Only row 1 of TableExpand is written here; rows 0 and 2 stay as they were.
			for(f=0;f<param.NumberOfTable;f++) {
				// リクエストを設定
				if(param.CategoryTable[f]==0) {
					// Copies all four values of column 1 into columns 0 and 2, just as the integer
					// loop above does for single values.
					for(i=0;i<4;i++) {
						param.ParamTable[f,0,i]=param.ParamTable[f,2,i]=param.ParamTable[f,1,i];}
					// Identity expansion: entry i holds i, so the lookup leaves input values
					// unchanged. The (byte) cast keeps only the low eight bits of i.
					for(i=0;i<VpProcManager.PROC_MAX;i++) {
						param.TableExpand[f,1,i]=(byte)i;
					}
				}
				// シグモイドカーブにする
				else {
					// The four stored integers are scaled to doubles: value 0 by 0.001 and values
					// 1 to 3 by 0.01. For Color's "ForeWight[f]", whose column 1 holds 30, 100, 0
					// and 50, this gives side 0.03, mid 1.0, pow 0.0 and dim 0.5.
					side=param.ParamTable[f,1,0]*0.001;
					mid=param.ParamTable[f,1,1]*0.01;
					pow=param.ParamTable[f,1,2]*0.01;
					dim=param.ParamTable[f,1,3]*0.01;
					// The sign of side picks the curve. Zero or positive calls Sigmoid with side
					// as is; negative calls TwinSigmoid with its magnitude, so a stored -20
					// becomes TwinSigmoid(0.02, ...). Unlike DevelopConvertTable, a side of
					// exactly zero still calls Sigmoid here.
					if(side>=0.0) {
						ctable.Sigmoid(side,mid,pow,dim);
					}
					// 指数の値が負のとき
					else {
						ctable.TwinSigmoid(-side,mid,pow,dim);
					}
					// Copies ctable.Tbl entries 0..PROC_MAX-1 into row 1 of this table's
					// expansion.
					for(i=0;i<VpProcManager.PROC_MAX;i++) {
						param.TableExpand[f,1,i]=ctable.Tbl[i];
					}
				}
			}
		}
		/// <summary>初期設定</summary>
		public void		DefaultAware(VpProcSt param) {
			// One integer set in category 2 and one table, "Focus[]", also in category 2, all with
			// explicit values in all three columns. The names given in these methods become part
			// of the keys LoadSourceCore and SaveSource use, so renaming one stops it matching
			// values stored under the old name.
			param.NameProc="Aware";
			param.NumberOfInt=2;
			int i=0;
			// NumberOfInt and NumberOfTable are set before their entries, and i steps through the
			// slots. Each count must equal the number of entries written after it, because
			// Default, LoadSourceCore, SaveSource and InitRequest all loop up to these counts.
			param.NameInt[i]="Dilation";			param.CategoryInt[i]=2;
			param.ParamInt[i,0]=0;					param.ParamInt[i,1]=0;					param.ParamInt[i,2]=0; i++;
			param.NameInt[i]="Smooth";				param.CategoryInt[i]=2;
			param.ParamInt[i,0]=0;					param.ParamInt[i,1]=0;					param.ParamInt[i,2]=0; i++;
			param.NumberOfTable=1;
			i=0;
			param.NameTable[i]="Focus[]";			param.CategoryTable[i]=2;
			// The middle subscript selects the column and the last subscript selects one of the
			// four values. Default only reads column 1 of a table in this category, here 0, 0, 0
			// and 100, which gives side 0 and so a Sigmoid call.
			param.ParamTable[i,0,0]= 0;				param.ParamTable[i,1,0]=   0;			param.ParamTable[i,2,0]= 20;
			param.ParamTable[i,0,1]= 0;				param.ParamTable[i,1,1]=   0;			param.ParamTable[i,2,1]= 50;
			param.ParamTable[i,0,2]= 20;			param.ParamTable[i,1,2]=   0;			param.ParamTable[i,2,2]=  0;
			param.ParamTable[i,0,3]= 80;			param.ParamTable[i,1,3]= 100;			param.ParamTable[i,2,3]=100; i++;
		}
		public void		DefaultColor(VpProcSt param) {
			// Twelve integer parameters, all in category 4 except the first, and eighteen table
			// parameters in category 4.
			param.NameProc="Color";
			param.NumberOfInt=12;
			int i=0;
			// "Index" is category 0, so only column 1 is written here, and Default copies it into
			// columns 0 and 2.
			param.NameInt[i]="Index";			param.CategoryInt[i]=0;
			param.ParamInt[i,1]=0;				i++;
			param.NameInt[i]="Master";			param.CategoryInt[i]=4;
			// PROC_MAX from VpProcManager serves here as a parameter value as well as a table
			// length, so changing that constant also changes these defaults.
			param.ParamInt[i,0]=PROC_MAX;		param.ParamInt[i,1]=PROC_MAX;			param.ParamInt[i,2]=PROC_MAX; i++;
			param.NameInt[i]="Wight";			param.CategoryInt[i]=4;
			param.ParamInt[i,0]=  0;			param.ParamInt[i,1]=220;				param.ParamInt[i,2]=PROC_MAX; i++;
			param.NameInt[i]="Skin";			param.CategoryInt[i]=4;
			param.ParamInt[i,0]=  0;			param.ParamInt[i,1]=220;				param.ParamInt[i,2]=PROC_MAX; i++;
			param.NameInt[i]="ShiftHue";		param.CategoryInt[i]=4;
			param.ParamInt[i,0]=  0;			param.ParamInt[i,1]=  0;				param.ParamInt[i,2]=0;		  i++;
			param.NameInt[i]="TwinTblCx";		param.CategoryInt[i]=4;
			param.ParamInt[i,0]=128;			param.ParamInt[i,1]=128;				param.ParamInt[i,2]=128;	  i++;
			param.NameInt[i]="TwinTblCy";		param.CategoryInt[i]=4;
			param.ParamInt[i,0]=128;			param.ParamInt[i,1]=128;				param.ParamInt[i,2]=128;	  i++;
			param.NameInt[i]="ForeHue";			param.CategoryInt[i]=4;
			param.ParamInt[i,0]=  0;			param.ParamInt[i,1]=  0;				param.ParamInt[i,2]=  0;	  i++;
			param.NameInt[i]="ForeHueWight";	param.CategoryInt[i]=4;
			param.ParamInt[i,0]=  0;			param.ParamInt[i,1]=  0;				param.ParamInt[i,2]=  0;	  i++;
			param.NameInt[i]="ForeHistgram";	param.CategoryInt[i]=4;
			param.ParamInt[i,0]=128;			param.ParamInt[i,1]=128;				param.ParamInt[i,2]=128;	  i++;
			param.NameInt[i]="ForeTwinTblCx";	param.CategoryInt[i]=4;
			param.ParamInt[i,0]=128;			param.ParamInt[i,1]=128;				param.ParamInt[i,2]=128;	  i++;
			param.NameInt[i]="ForeTwinTblCy";	param.CategoryInt[i]=4;
			param.ParamInt[i,0]=128;			param.ParamInt[i,1]=128;				param.ParamInt[i,2]=128;	  i++;
			param.NumberOfTable=18;
			i=0;
			// The channel tables R[] through L[] hold identical values in all three columns.
			param.NameTable[i]="R[]";			param.CategoryTable[i]=4;
			param.ParamTable[i,0,0]=  0;		param.ParamTable[i,1,0]=  0;			param.ParamTable[i,2,0]=  0;
			param.ParamTable[i,0,1]= 50;		param.ParamTable[i,1,1]= 50;			param.ParamTable[i,2,1]= 50;
			param.ParamTable[i,0,2]=  0;		param.ParamTable[i,1,2]=  0;			param.ParamTable[i,2,2]=  0;
			param.ParamTable[i,0,3]=100;		param.ParamTable[i,1,3]=100;			param.ParamTable[i,2,3]=100; i++;
			param.NameTable[i]="G[]";			param.CategoryTable[i]=4;
			param.ParamTable[i,0,0]=  0;		param.ParamTable[i,1,0]=  0;			param.ParamTable[i,2,0]=  0;
			param.ParamTable[i,0,1]= 50;		param.ParamTable[i,1,1]= 50;			param.ParamTable[i,2,1]= 50;
			param.ParamTable[i,0,2]=  0;		param.ParamTable[i,1,2]=  0;			param.ParamTable[i,2,2]=  0;
			param.ParamTable[i,0,3]=100;		param.ParamTable[i,1,3]=100;			param.ParamTable[i,2,3]=100; i++;
			param.NameTable[i]="B[]";			param.CategoryTable[i]=4;
			param.ParamTable[i,0,0]=  0;		param.ParamTable[i,1,0]=  0;			param.ParamTable[i,2,0]=  0;
			param.ParamTable[i,0,1]= 50;		param.ParamTable[i,1,1]= 50;			param.ParamTable[i,2,1]= 50;
			param.ParamTable[i,0,2]=  0;		param.ParamTable[i,1,2]=  0;			param.ParamTable[i,2,2]=  0;
			param.ParamTable[i,0,3]=100;		param.ParamTable[i,1,3]=100;			param.ParamTable[i,2,3]=100; i++;
			param.NameTable[i]="S[]";			param.CategoryTable[i]=4;
			param.ParamTable[i,0,0]=  0;		param.ParamTable[i,1,0]=  0;			param.ParamTable[i,2,0]=  0;
			param.ParamTable[i,0,1]= 50;		param.ParamTable[i,1,1]= 50;			param.ParamTable[i,2,1]= 50;
			param.ParamTable[i,0,2]=  0;		param.ParamTable[i,1,2]=  0;			param.ParamTable[i,2,2]=  0;
			param.ParamTable[i,0,3]=100;		param.ParamTable[i,1,3]=100;			param.ParamTable[i,2,3]=100; i++;
			param.NameTable[i]="L[]";			param.CategoryTable[i]=4;
			param.ParamTable[i,0,0]=  0;		param.ParamTable[i,1,0]=  0;			param.ParamTable[i,2,0]=  0;
			param.ParamTable[i,0,1]= 50;		param.ParamTable[i,1,1]= 50;			param.ParamTable[i,2,1]= 50;
			param.ParamTable[i,0,2]=  0;		param.ParamTable[i,1,2]=  0;			param.ParamTable[i,2,2]=  0;
			param.ParamTable[i,0,3]=100;		param.ParamTable[i,1,3]=100;			param.ParamTable[i,2,3]=100; i++;
			param.NameTable[i]="L1[]";			param.CategoryTable[i]=4;
			param.ParamTable[i,0,0]= 20;		param.ParamTable[i,1,0]= 20;			param.ParamTable[i,2,0]= 20;
			// A value 1 of -1 in any column makes DevelopConvertTable give this table an identity
			// expansion in all three rows instead of a curve. Default does not test for it and
			// still builds a curve from side 0.02 and mid -0.01.
			param.ParamTable[i,0,1]= -1;		param.ParamTable[i,1,1]= -1;			param.ParamTable[i,2,1]= -1;
			param.ParamTable[i,0,2]=  0;		param.ParamTable[i,1,2]=  0;			param.ParamTable[i,2,2]=  0;
			param.ParamTable[i,0,3]=100;		param.ParamTable[i,1,3]=100;			param.ParamTable[i,2,3]=100; i++;
			param.NameTable[i]="L2[]";			param.CategoryTable[i]=4;
			param.ParamTable[i,0,0]= 20;		param.ParamTable[i,1,0]= 20;			param.ParamTable[i,2,0]= 20;
			param.ParamTable[i,0,1]= -1;		param.ParamTable[i,1,1]= -1;			param.ParamTable[i,2,1]= -1;
			param.ParamTable[i,0,2]=  0;		param.ParamTable[i,1,2]=  0;			param.ParamTable[i,2,2]=  0;
			param.ParamTable[i,0,3]=100;		param.ParamTable[i,1,3]=100;			param.ParamTable[i,2,3]=100; i++;
			param.NameTable[i]="ShiftHue[f]";			param.CategoryTable[i]=4;
			param.ParamTable[i,0,0]= 20;		param.ParamTable[i,1,0]= 20;			param.ParamTable[i,2,0]= 20;
			param.ParamTable[i,0,1]=100;		param.ParamTable[i,1,1]=100;			param.ParamTable[i,2,1]=100;
			param.ParamTable[i,0,2]=100;		param.ParamTable[i,1,2]=100;			param.ParamTable[i,2,2]=100;
			param.ParamTable[i,0,3]=  0;		param.ParamTable[i,1,3]=  0;			param.ParamTable[i,2,3]=  0; i++;
			param.NameTable[i]="EdgeWight[e]";			param.CategoryTable[i]=4;
			param.ParamTable[i,0,0]=  0;		param.ParamTable[i,1,0]=  0;			param.ParamTable[i,2,0]=  0;
			// Only column 1 holds -1 here, which is enough: DevelopConvertTable tests value 1 of
			// all three columns and expands every row as identity if any of them is negative. The
			// spaced "- 1" is the same value -1.
			param.ParamTable[i,0,1]=  0;		param.ParamTable[i,1,1]=- 1;			param.ParamTable[i,2,1]=  0;
			param.ParamTable[i,0,2]=  0;		param.ParamTable[i,1,2]=  0;			param.ParamTable[i,2,2]=  0;
			param.ParamTable[i,0,3]=100;		param.ParamTable[i,1,3]=100;			param.ParamTable[i,2,3]=100; i++;
			param.NameTable[i]="EdgeContrast[]";			param.CategoryTable[i]=4;
			param.ParamTable[i,0,0]=  0;		param.ParamTable[i,1,0]=  0;			param.ParamTable[i,2,0]=  0;
			param.ParamTable[i,0,1]=  0;		param.ParamTable[i,1,1]= -1;			param.ParamTable[i,2,1]=  0;
			param.ParamTable[i,0,2]=  0;		param.ParamTable[i,1,2]=  0;			param.ParamTable[i,2,2]=  0;
			param.ParamTable[i,0,3]=100;		param.ParamTable[i,1,3]=100;			param.ParamTable[i,2,3]=100; i++;
			param.NameTable[i]="ForeWight[f]";			param.CategoryTable[i]=4;
			param.ParamTable[i,0,0]= 30;		param.ParamTable[i,1,0]= 30;			param.ParamTable[i,2,0]= 30;
			param.ParamTable[i,0,1]=100;		param.ParamTable[i,1,1]=100;			param.ParamTable[i,2,1]=100;
			param.ParamTable[i,0,2]=  0;		param.ParamTable[i,1,2]=  0;			param.ParamTable[i,2,2]=  0;
			param.ParamTable[i,0,3]= 50;		param.ParamTable[i,1,3]= 50;			param.ParamTable[i,2,3]= 50; i++;
			param.NameTable[i]="ForeR[]";		param.CategoryTable[i]=4;
			param.ParamTable[i,0,0]=  0;		param.ParamTable[i,1,0]=  0;			param.ParamTable[i,2,0]=  0;
			param.ParamTable[i,0,1]=  0;		param.ParamTable[i,1,1]=  0;			param.ParamTable[i,2,1]=  0;
			param.ParamTable[i,0,2]=  0;		param.ParamTable[i,1,2]=  0;			param.ParamTable[i,2,2]=  0;
			param.ParamTable[i,0,3]=100;		param.ParamTable[i,1,3]=100;			param.ParamTable[i,2,3]=100; i++;
			param.NameTable[i]="ForeG[]";		param.CategoryTable[i]=4;
			param.ParamTable[i,0,0]=  0;		param.ParamTable[i,1,0]=  0;			param.ParamTable[i,2,0]=  0;
			param.ParamTable[i,0,1]=  0;		param.ParamTable[i,1,1]=  0;			param.ParamTable[i,2,1]=  0;
			param.ParamTable[i,0,2]=  0;		param.ParamTable[i,1,2]=  0;			param.ParamTable[i,2,2]=  0;
			param.ParamTable[i,0,3]=100;		param.ParamTable[i,1,3]=100;			param.ParamTable[i,2,3]=100; i++;
			param.NameTable[i]="ForeB[]";		param.CategoryTable[i]=4;
			param.ParamTable[i,0,0]=  0;		param.ParamTable[i,1,0]=  0;			param.ParamTable[i,2,0]=  0;
			param.ParamTable[i,0,1]=  0;		param.ParamTable[i,1,1]=  0;			param.ParamTable[i,2,1]=  0;
			param.ParamTable[i,0,2]=  0;		param.ParamTable[i,1,2]=  0;			param.ParamTable[i,2,2]=  0;
			param.ParamTable[i,0,3]=100;		param.ParamTable[i,1,3]=100;			param.ParamTable[i,2,3]=100; i++;
			param.NameTable[i]="ForeS[]";		param.CategoryTable[i]=4;
			param.ParamTable[i,0,0]=  0;		param.ParamTable[i,1,0]=  0;			param.ParamTable[i,2,0]=  0;
			param.ParamTable[i,0,1]=  0;		param.ParamTable[i,1,1]=  0;			param.ParamTable[i,2,1]=  0;
			param.ParamTable[i,0,2]=  0;		param.ParamTable[i,1,2]=  0;			param.ParamTable[i,2,2]=  0;
			param.ParamTable[i,0,3]=100;		param.ParamTable[i,1,3]=100;			param.ParamTable[i,2,3]=100; i++;
			param.NameTable[i]="ForeL[]";		param.CategoryTable[i]=4;
			param.ParamTable[i,0,0]=  0;		param.ParamTable[i,1,0]=  0;			param.ParamTable[i,2,0]=  0;
			param.ParamTable[i,0,1]=  0;		param.ParamTable[i,1,1]=  0;			param.ParamTable[i,2,1]=  0;
			param.ParamTable[i,0,2]=  0;		param.ParamTable[i,1,2]=  0;			param.ParamTable[i,2,2]=  0;
			param.ParamTable[i,0,3]=100;		param.ParamTable[i,1,3]=100;			param.ParamTable[i,2,3]=100; i++;
			param.NameTable[i]="ForeL1[]";		param.CategoryTable[i]=4;
			param.ParamTable[i,0,0]= 20;		param.ParamTable[i,1,0]= 20;			param.ParamTable[i,2,0]= 20;
			param.ParamTable[i,0,1]= -1;		param.ParamTable[i,1,1]= -1;			param.ParamTable[i,2,1]= -1;
			param.ParamTable[i,0,2]=  0;		param.ParamTable[i,1,2]=  0;			param.ParamTable[i,2,2]=  0;
			param.ParamTable[i,0,3]=100;		param.ParamTable[i,1,3]=100;			param.ParamTable[i,2,3]=100; i++;
			param.NameTable[i]="ForeL2[]";		param.CategoryTable[i]=4;
			param.ParamTable[i,0,0]= 20;		param.ParamTable[i,1,0]= 20;			param.ParamTable[i,2,0]= 20;
			param.ParamTable[i,0,1]= -1;		param.ParamTable[i,1,1]= -1;			param.ParamTable[i,2,1]= -1;
			param.ParamTable[i,0,2]=  0;		param.ParamTable[i,1,2]=  0;			param.ParamTable[i,2,2]=  0;
			param.ParamTable[i,0,3]=100;		param.ParamTable[i,1,3]=100;			param.ParamTable[i,2,3]=100; i++;
		}
		public void		DefaultForm(VpProcSt param) {
			// Nine integer parameters and one table, all in category 3, with every integer column
			// at 0.
			param.NameProc="Form";
			param.NumberOfInt=9;
			int i=0;
			param.NameInt[i]="Rect";		param.CategoryInt[i]=3;
			param.ParamInt[i,0]=0;					param.ParamInt[i,1]=0;					param.ParamInt[i,2]=0; i++;
			param.NameInt[i]="Point";		param.CategoryInt[i]=3;
			param.ParamInt[i,0]=0;					param.ParamInt[i,1]=0;					param.ParamInt[i,2]=0; i++;
			param.NameInt[i]="Aspect";		param.CategoryInt[i]=3;
			param.ParamInt[i,0]=0;					param.ParamInt[i,1]=0;					param.ParamInt[i,2]=0; i++;
			param.NameInt[i]="Shear";		param.CategoryInt[i]=3;
			param.ParamInt[i,0]=0;					param.ParamInt[i,1]=0;					param.ParamInt[i,2]=0; i++;
			param.NameInt[i]="Cardioid";	param.CategoryInt[i]=3;
			param.ParamInt[i,0]=0;					param.ParamInt[i,1]=0;					param.ParamInt[i,2]=0; i++;
			param.NameInt[i]="Zigzag";		param.CategoryInt[i]=3;
			param.ParamInt[i,0]=0;					param.ParamInt[i,1]=0;					param.ParamInt[i,2]=0; i++;
			param.NameInt[i]="Skelton";		param.CategoryInt[i]=3;
			param.ParamInt[i,0]=0;					param.ParamInt[i,1]=0;					param.ParamInt[i,2]=0; i++;
			param.NameInt[i]="Rift";		param.CategoryInt[i]=3;
			param.ParamInt[i,0]=0;					param.ParamInt[i,1]=0;					param.ParamInt[i,2]=0; i++;
			param.NameInt[i]="Relax";		param.CategoryInt[i]=3;
			param.ParamInt[i,0]=0;					param.ParamInt[i,1]=0;					param.ParamInt[i,2]=0; i++;
			param.NumberOfTable=1;
			i=0;
			param.NameTable[i]="Relax[f]";		param.CategoryTable[i]=3;
			// The columns differ here: column 1 starts with 30 while columns 0 and 2 start with 0.
			// Default builds the expansion from column 1 only.
			param.ParamTable[i,0,0]=  0;		param.ParamTable[i,1,0]= 30;			param.ParamTable[i,2,0]=  0;
			param.ParamTable[i,0,1]= -1;		param.ParamTable[i,1,1]= -1;			param.ParamTable[i,2,1]= -1;
			param.ParamTable[i,0,2]=  0;		param.ParamTable[i,1,2]=  0;			param.ParamTable[i,2,2]=  0;
			param.ParamTable[i,0,3]=100;		param.ParamTable[i,1,3]=100;			param.ParamTable[i,2,3]=100; i++;

		}
		public void		DefaultGround(VpProcSt param) {
			// Twenty-three integer parameters and three tables. Integers in category 0 set only
			// column 1. Those in category 1 give three columns of their own.
			param.NameProc="Ground";
			param.NumberOfInt=23;
			int i=0;
			param.NameInt[i]="Type";			param.CategoryInt[i]=0;
			param.ParamInt[i,1]=2;			i++;
			param.NameInt[i]="Wight"	;		param.CategoryInt[i]=1;
			param.ParamInt[i,0]=128;		param.ParamInt[i,1]=128;		param.ParamInt[i,2]=128; i++;
			// R, G and B are each category 0 with column 1 set to 255, and Default then fills
			// columns 0 and 2 with 255 as well.
			param.NameInt[i]="R"	;			param.CategoryInt[i]=0;			param.ParamInt[i,1]=255; i++;
			param.NameInt[i]="G"	;			param.CategoryInt[i]=0;			param.ParamInt[i,1]=255; i++;
			param.NameInt[i]="B"	;			param.CategoryInt[i]=0;			param.ParamInt[i,1]=255; i++;
			param.NameInt[i]="NoisePowH";		param.CategoryInt[i]=1;
			param.ParamInt[i,0]=  0;		param.ParamInt[i,1]=  0;		param.ParamInt[i,2]=  0; i++;
			param.NameInt[i]="NoisePowS";		param.CategoryInt[i]=1;
			param.ParamInt[i,0]=  0;		param.ParamInt[i,1]=  0;		param.ParamInt[i,2]=  0; i++;
			param.NameInt[i]="NoisePowL";		param.CategoryInt[i]=1;
			param.ParamInt[i,0]=  0;		param.ParamInt[i,1]=  0;		param.ParamInt[i,2]=  0; i++;
			param.NameInt[i]="NoiseDimH";		param.CategoryInt[i]=1;
			param.ParamInt[i,0]= 50;		param.ParamInt[i,1]= 50;		param.ParamInt[i,2]= 50; i++;
			param.NameInt[i]="NoiseDimS";		param.CategoryInt[i]=1;
			param.ParamInt[i,0]= 50;		param.ParamInt[i,1]= 50;		param.ParamInt[i,2]= 50; i++;
			param.NameInt[i]="NoiseDimL";		param.CategoryInt[i]=1;
			param.ParamInt[i,0]= 50;		param.ParamInt[i,1]= 50;		param.ParamInt[i,2]= 50; i++;
			param.NameInt[i]="Scale";	param.CategoryInt[i]=1;
			// "Scale" has a different value in each column (80, 100, 120). Default leaves them
			// apart, whereas InitRequest would set all three to 100.
			param.ParamInt[i,0]= 80;		param.ParamInt[i,1]=100;		param.ParamInt[i,2]=120; i++;
			param.NameInt[i]="Hue";		param.CategoryInt[i]=1;
			param.ParamInt[i,0]=  0;		param.ParamInt[i,1]=  0;		param.ParamInt[i,2]= 64; i++;
			param.NameInt[i]="VecBL";	param.CategoryInt[i]=1;
			param.ParamInt[i,0]= 80;		param.ParamInt[i,1]=100;		param.ParamInt[i,2]=120; i++;
			param.NameInt[i]="VecDL";	param.CategoryInt[i]=1;
			param.ParamInt[i,0]= 80;		param.ParamInt[i,1]=100;		param.ParamInt[i,2]=120; i++;
			param.NameInt[i]="VecBS";	param.CategoryInt[i]=1;
			param.ParamInt[i,0]=  0;		param.ParamInt[i,1]=  0;		param.ParamInt[i,2]= 20; i++;
			param.NameInt[i]="VecDS";	param.CategoryInt[i]=1;
			param.ParamInt[i,0]= 50;		param.ParamInt[i,1]=150;		param.ParamInt[i,2]=200; i++;
			param.NameInt[i]="CurveP";	param.CategoryInt[i]=1;
			param.ParamInt[i,0]= 20;		param.ParamInt[i,1]= 20;		param.ParamInt[i,2]= 20; i++;
			param.NameInt[i]="CurveM";	param.CategoryInt[i]=1;
			param.ParamInt[i,0]=  0;		param.ParamInt[i,1]=  0;		param.ParamInt[i,2]=  0; i++;
			param.NameInt[i]="EscWight";		param.CategoryInt[i]=1;
			param.ParamInt[i,0]=  0;		param.ParamInt[i,1]=  0;		param.ParamInt[i,2]=  0; i++;
			param.NameInt[i]="CodeRotation";	param.CategoryInt[i]=1;
			param.ParamInt[i,0]=  0;		param.ParamInt[i,1]=  0;		param.ParamInt[i,2]=  0; i++;
			param.NameInt[i]="CodeMoveX";		param.CategoryInt[i]=1;
			param.ParamInt[i,0]=  0;		param.ParamInt[i,1]=  0;		param.ParamInt[i,2]=  0; i++;
			param.NameInt[i]="CodeMoveY";	param.CategoryInt[i]=1;
			param.ParamInt[i,0]=  0;		param.ParamInt[i,1]=  0;		param.ParamInt[i,2]=  0; i++;
			param.NumberOfTable=3;
			i=0;
			// "Copy[f]" and "Noise[f]" use category 5 and "Wight[f]" uses category 1. Default
			// treats all three alike because none of them is category 0.
			param.NameTable[i]="Copy[f]";	param.CategoryTable[i]=5;
			param.ParamTable[i,0,0]=  0;		param.ParamTable[i,1,0]=  0;			param.ParamTable[i,2,0]=  0;
			param.ParamTable[i,0,1]= -1;		param.ParamTable[i,1,1]= -1;			param.ParamTable[i,2,1]= -1;
			param.ParamTable[i,0,2]=100;		param.ParamTable[i,1,2]=100;			param.ParamTable[i,2,2]=100;
			param.ParamTable[i,0,3]=100;		param.ParamTable[i,1,3]=100;			param.ParamTable[i,2,3]=100; i++;
			param.NameTable[i]="Wight[f]"	;	param.CategoryTable[i]=1;
			param.ParamTable[i,0,0]=  0;		param.ParamTable[i,1,0]=  0;			param.ParamTable[i,2,0]=  0;
			param.ParamTable[i,0,1]=  0;		param.ParamTable[i,1,1]=  0;			param.ParamTable[i,2,1]=  0;
			param.ParamTable[i,0,2]= 50;		param.ParamTable[i,1,2]= 80;			param.ParamTable[i,2,2]=100;
			param.ParamTable[i,0,3]= 50;		param.ParamTable[i,1,3]= 80;			param.ParamTable[i,2,3]=100; i++;
			param.NameTable[i]="Noise[f]"	;	param.CategoryTable[i]=5;
			param.ParamTable[i,0,0]=  0;		param.ParamTable[i,1,0]=  0;			param.ParamTable[i,2,0]=  0;
			param.ParamTable[i,0,1]=  0;		param.ParamTable[i,1,1]=  0;			param.ParamTable[i,2,1]=  0;
			param.ParamTable[i,0,2]=100;		param.ParamTable[i,1,2]=100;			param.ParamTable[i,2,2]=100;
			param.ParamTable[i,0,3]=  0;		param.ParamTable[i,1,3]=  0;			param.ParamTable[i,2,3]=  0; i++;
		}
		public void		DefaultFilter(VpProcSt param) {
			// Twelve integer parameters, the first ("Channel") in category 0 and the rest in
			// category 5, plus eight tables in category 5.
			param.NameProc="Filter";
			param.NumberOfInt=12;
			int i=0;
			param.NameInt[i]="Channel";			param.CategoryInt[i]=0;
			param.ParamInt[i,1]=2;			i++;
			param.NameInt[i]="BlurL";			param.CategoryInt[i]=5;
			param.ParamInt[i,0]=  0;		param.ParamInt[i,1]=  0;			param.ParamInt[i,2]=0; i++;
			param.NameInt[i]="BlurH";			param.CategoryInt[i]=5;
			param.ParamInt[i,0]=  0;		param.ParamInt[i,1]=  0;			param.ParamInt[i,2]=0; i++;
			param.NameInt[i]="Soft";			param.CategoryInt[i]=5;
			param.ParamInt[i,0]=  0;		param.ParamInt[i,1]=  0;			param.ParamInt[i,2]=0; i++;
			param.NameInt[i]="SoftMinW";			param.CategoryInt[i]=5;
			param.ParamInt[i,0]=  0;		param.ParamInt[i,1]=  0;			param.ParamInt[i,2]=0; i++;
			param.NameInt[i]="SlickLoop";		param.CategoryInt[i]=5;
			param.ParamInt[i,0]= 10;		param.ParamInt[i,1]= 10;			param.ParamInt[i,2]=10; i++;
			param.NameInt[i]="SlickSkip";		param.CategoryInt[i]=5;
			param.ParamInt[i,0]= 16;		param.ParamInt[i,1]= 16;			param.ParamInt[i,2]=16; i++;
			param.NameInt[i]="SlickDir";		param.CategoryInt[i]=5;
			param.ParamInt[i,0]=  8;		param.ParamInt[i,1]=  8;			param.ParamInt[i,2]= 8; i++;
			param.NameInt[i]="SlickLen";		param.CategoryInt[i]=5;
			param.ParamInt[i,0]=  0;		param.ParamInt[i,1]=  0;			param.ParamInt[i,2]= 0; i++;
			param.NameInt[i]="SlickMinLen";		param.CategoryInt[i]=5;
			param.ParamInt[i,0]=  2;		param.ParamInt[i,1]=  2;			param.ParamInt[i,2]= 2; i++;
			param.NameInt[i]="SlickCapa";		param.CategoryInt[i]=5;
			param.ParamInt[i,0]= 20;		param.ParamInt[i,1]= 30;			param.ParamInt[i,2]= 40; i++;
			param.NameInt[i]="Spot";			param.CategoryInt[i]=5;
			param.ParamInt[i,0]=  0;		param.ParamInt[i,1]=  0;			param.ParamInt[i,2]= 0; i++;
			param.NumberOfTable=8;
			i=0;
			param.NameTable[i]="Wight[f]";		param.CategoryTable[i]=5;
			param.ParamTable[i,0,0]=  0;		param.ParamTable[i,1,0]=  0;			param.ParamTable[i,2,0]=  0;
			param.ParamTable[i,0,1]=100;		param.ParamTable[i,1,1]=100;			param.ParamTable[i,2,1]=100;
			param.ParamTable[i,0,2]=100;		param.ParamTable[i,1,2]=100;			param.ParamTable[i,2,2]=100;
			param.ParamTable[i,0,3]=100;		param.ParamTable[i,1,3]=100;			param.ParamTable[i,2,3]=100; i++;
			param.NameTable[i]="BlurLH[f]";			param.CategoryTable[i]=5;
			param.ParamTable[i,0,0]=  0;		param.ParamTable[i,1,0]=  0;			param.ParamTable[i,2,0]=  0;
			param.ParamTable[i,0,1]=100;		param.ParamTable[i,1,1]=100;			param.ParamTable[i,2,1]=100;
			param.ParamTable[i,0,2]=  0;		param.ParamTable[i,1,2]=  0;			param.ParamTable[i,2,2]=  0;
			param.ParamTable[i,0,3]=100;		param.ParamTable[i,1,3]=100;			param.ParamTable[i,2,3]=100; i++;
			param.NameTable[i]="BlurRgbL[]";		param.CategoryTable[i]=5;
			param.ParamTable[i,0,0]=  0;		param.ParamTable[i,1,0]=  0;			param.ParamTable[i,2,0]=  0;
			param.ParamTable[i,0,1]= 50;		param.ParamTable[i,1,1]= 50;			param.ParamTable[i,2,1]= 50;
			param.ParamTable[i,0,2]=  0;		param.ParamTable[i,1,2]=  0;			param.ParamTable[i,2,2]=  0;
			param.ParamTable[i,0,3]=100;		param.ParamTable[i,1,3]=100;			param.ParamTable[i,2,3]=100; i++;
			param.NameTable[i]="BlurRgbH[]";		param.CategoryTable[i]=5;
			param.ParamTable[i,0,0]=  0;		param.ParamTable[i,1,0]=  0;			param.ParamTable[i,2,0]=  0;
			param.ParamTable[i,0,1]= 50;		param.ParamTable[i,1,1]= 50;			param.ParamTable[i,2,1]= 50;
			param.ParamTable[i,0,2]=  0;		param.ParamTable[i,1,2]=  0;			param.ParamTable[i,2,2]=  0;
			param.ParamTable[i,0,3]=100;		param.ParamTable[i,1,3]=100;			param.ParamTable[i,2,3]=100; i++;
			param.NameTable[i]="SoftCapa[f]";		param.CategoryTable[i]=5;
			param.ParamTable[i,0,0]= 30;		param.ParamTable[i,1,0]= 30;			param.ParamTable[i,2,0]= 30;
			param.ParamTable[i,0,1]=100;		param.ParamTable[i,1,1]=100;			param.ParamTable[i,2,1]=100;
			param.ParamTable[i,0,2]= 30;		param.ParamTable[i,1,2]= 50;			param.ParamTable[i,2,2]= 70;
			param.ParamTable[i,0,3]=  5;		param.ParamTable[i,1,3]=  5;			param.ParamTable[i,2,3]=  5; i++;
			param.NameTable[i]="SlickLen[f]";		param.CategoryTable[i]=5;
			param.ParamTable[i,0,0]= 30;		param.ParamTable[i,1,0]= 30;			param.ParamTable[i,2,0]= 30;
			param.ParamTable[i,0,1]=100;		param.ParamTable[i,1,1]=100;			param.ParamTable[i,2,1]=100;
			param.ParamTable[i,0,2]=100;		param.ParamTable[i,1,2]=100;			param.ParamTable[i,2,2]=100;
			param.ParamTable[i,0,3]= 50;		param.ParamTable[i,1,3]= 50;			param.ParamTable[i,2,3]= 50; i++;
			param.NameTable[i]="SlickCapa[f]";		param.CategoryTable[i]=5;
			param.ParamTable[i,0,0]= 30;		param.ParamTable[i,1,0]= 30;			param.ParamTable[i,2,0]= 30;
			param.ParamTable[i,0,1]=100;		param.ParamTable[i,1,1]=100;			param.ParamTable[i,2,1]=100;
			param.ParamTable[i,0,2]=100;		param.ParamTable[i,1,2]=100;			param.ParamTable[i,2,2]=100;
			param.ParamTable[i,0,3]= 50;		param.ParamTable[i,1,3]= 50;			param.ParamTable[i,2,3]= 50; i++;
			param.NameTable[i]="Spot[]";		param.CategoryTable[i]=5;
			param.ParamTable[i,0,0]= 20;		param.ParamTable[i,1,0]= 20;			param.ParamTable[i,2,0]= 20;
			param.ParamTable[i,0,1]=  0;		param.ParamTable[i,1,1]=  0;			param.ParamTable[i,2,1]=  0;
			param.ParamTable[i,0,2]=  0;		param.ParamTable[i,1,2]=  0;			param.ParamTable[i,2,2]=  0;
			param.ParamTable[i,0,3]= 10;		param.ParamTable[i,1,3]= 20;			param.ParamTable[i,2,3]= 30; i++;

		}
		public void		DefaultLow(VpProcSt param) {
			// Six integers and two tables; only "Option" is category 0.
			param.NameProc="Low";
			param.NumberOfInt=6;
			int i=0;
			param.NameInt[i]="Option";		param.CategoryInt[i]=0;
			param.ParamInt[i,1]=  0;		i++;
			param.NameInt[i]="MinPal";			param.CategoryInt[i]=5;
			param.ParamInt[i,0]=  0;		param.ParamInt[i,1]=  3;		param.ParamInt[i,2]= 16; i++;
			param.NameInt[i]="MaxPal";			param.CategoryInt[i]=5;
			param.ParamInt[i,0]=  0;		param.ParamInt[i,1]=  8;		param.ParamInt[i,2]= 16; i++;
			param.NameInt[i]="FilterMajor";		param.CategoryInt[i]=5;
			param.ParamInt[i,0]=  0;		param.ParamInt[i,1]=  1;		param.ParamInt[i,2]=  0; i++;
			param.NameInt[i]="FilterSymmetric";		param.CategoryInt[i]=5;
			param.ParamInt[i,0]=  0;		param.ParamInt[i,1]=  1;		param.ParamInt[i,2]=  0; i++;
			param.NameInt[i]="ClusterMinD";		param.CategoryInt[i]=5;
			param.ParamInt[i,0]= 16;		param.ParamInt[i,1]= 16;		param.ParamInt[i,2]= 16; i++;
			param.NumberOfTable=2;
			i=0;
			// "NumPal[f]" has side 0 in every column. Default therefore calls Sigmoid with side 0
			// for column 1, while DevelopConvertTable leaves each row at whatever ctable.Init
			// produces.
			param.NameTable[i]="NumPal[f]";		param.CategoryTable[i]=5;
			param.ParamTable[i,0,0]=  0;		param.ParamTable[i,1,0]=  0;			param.ParamTable[i,2,0]=  0;
			param.ParamTable[i,0,1]=  0;		param.ParamTable[i,1,1]=  0;			param.ParamTable[i,2,1]=  0;
			param.ParamTable[i,0,2]= 50;		param.ParamTable[i,1,2]=100;			param.ParamTable[i,2,2]=100;
			param.ParamTable[i,0,3]= 50;		param.ParamTable[i,1,3]=100;			param.ParamTable[i,2,3]=100; i++;
			param.NameTable[i]="NumFilter[f]";		param.CategoryTable[i]=5;
			param.ParamTable[i,0,0]=  0;		param.ParamTable[i,1,0]=  0;			param.ParamTable[i,2,0]=  0;
			param.ParamTable[i,0,1]=  0;		param.ParamTable[i,1,1]=  0;			param.ParamTable[i,2,1]=  0;
			param.ParamTable[i,0,2]=100;		param.ParamTable[i,1,2]=100;			param.ParamTable[i,2,2]=100;
			param.ParamTable[i,0,3]=  0;		param.ParamTable[i,1,3]=  0;			param.ParamTable[i,2,3]=  0; i++;

		}
		public void		DefaultRegion(VpProcSt param) {
			// Two category-0 integers and one table whose column 1 starts with -1.
			param.NameProc="Region";
			param.NumberOfInt=2;
			int i=0;
			param.NameInt[i]="Target";			param.CategoryInt[i]=0;
			param.ParamInt[i,1]=1;		i++;
			param.NameInt[i]="Func";			param.CategoryInt[i]=0;
			param.ParamInt[i,1]=0;		i++;
			param.NumberOfTable=1;
			i=0;
			param.NameTable[i]="FuncWight[f]";		param.CategoryTable[i]=5;
			// Column 1 has side -1, so Default calls TwinSigmoid with side 0.001, mid 0, pow 1.0
			// and dim 1.0, and DevelopConvertTable does the same for that column. Columns 0 and 2
			// have side 0 and keep the Init table there.
			param.ParamTable[i,0,0]=  0;		param.ParamTable[i,1,0]= -1;			param.ParamTable[i,2,0]=  0;
			param.ParamTable[i,0,1]=  0;		param.ParamTable[i,1,1]=  0;			param.ParamTable[i,2,1]=  0;
			param.ParamTable[i,0,2]= 50;		param.ParamTable[i,1,2]=100 ;			param.ParamTable[i,2,2]=100;
			param.ParamTable[i,0,3]= 50;		param.ParamTable[i,1,3]=100;			param.ParamTable[i,2,3]=100; i++;

		}
		public void		DefaultPlane(VpProcSt param) {
			// Eighteen integers, of which "Target" and "Atr" are category 0, and six tables in
			// category 5.
			param.NameProc="Plane";
			param.NumberOfInt=18;
			int i=0;
			param.NameInt[i]="Target";			param.CategoryInt[i]=0;
			param.ParamInt[i,1]=1;		i++;
			param.NameInt[i]="Atr";				param.CategoryInt[i]=0;
			param.ParamInt[i,1]=5;			i++;
			param.NameInt[i]="Merge";			param.CategoryInt[i]=5;
			param.ParamInt[i,0]=  0;		param.ParamInt[i,1]=  0;		param.ParamInt[i,2]= 16; i++;
			param.NameInt[i]="MinFocus";		param.CategoryInt[i]=5;
			param.ParamInt[i,0]=  0;		param.ParamInt[i,1]=  0;		param.ParamInt[i,2]=  0; i++;
			param.NameInt[i]="MaxFocus";		param.CategoryInt[i]=5;
			// Column 1 of "MaxFocus" holds PROC_MAX while columns 0 and 2 hold 0. The category is
			// not 0, so Default keeps the columns apart.
			param.ParamInt[i,0]=  0;		param.ParamInt[i,1]=PROC_MAX;	param.ParamInt[i,2]=  0; i++;
			param.NameInt[i]="MinSpaceL";		param.CategoryInt[i]=5;
			param.ParamInt[i,0]=  0;		param.ParamInt[i,1]=  0;		param.ParamInt[i,2]=  0; i++;
			param.NameInt[i]="MinSpaceH";		param.CategoryInt[i]=5;
			param.ParamInt[i,0]=  0;		param.ParamInt[i,1]=  0;		param.ParamInt[i,2]=  0; i++;
			param.NameInt[i]="ScaleL";		param.CategoryInt[i]=5;
			param.ParamInt[i,0]=100;		param.ParamInt[i,1]= 100;		param.ParamInt[i,2]=100; i++;
			param.NameInt[i]="ScaleH";		param.CategoryInt[i]=5;
			param.ParamInt[i,0]=100;		param.ParamInt[i,1]= 100;		param.ParamInt[i,2]=100; i++;
			param.NameInt[i]="ErosionL";		param.CategoryInt[i]=5;
			param.ParamInt[i,0]=  0;		param.ParamInt[i,1]=  0;		param.ParamInt[i,2]=  0; i++;
			param.NameInt[i]="ErosionH";		param.CategoryInt[i]=5;
			param.ParamInt[i,0]=  0;		param.ParamInt[i,1]=  0;		param.ParamInt[i,2]=  0; i++;
			param.NameInt[i]="MeltPowerL";		param.CategoryInt[i]=5;
			param.ParamInt[i,0]= 0;			param.ParamInt[i,1]= 10;		param.ParamInt[i,2]=  0; i++;
			param.NameInt[i]="MeltPowerH";		param.CategoryInt[i]=5;
			param.ParamInt[i,0]= 0;			param.ParamInt[i,1]= 10;		param.ParamInt[i,2]=  0; i++;
			param.NameInt[i]="MeltAngleL";		param.CategoryInt[i]=5;
			param.ParamInt[i,0]= 0;			param.ParamInt[i,1]=-70;		param.ParamInt[i,2]=  0; i++;
			param.NameInt[i]="MeltAngleH";		param.CategoryInt[i]=5;
			param.ParamInt[i,0]= 0;			param.ParamInt[i,1]=-70;		param.ParamInt[i,2]=  0; i++;
			param.NameInt[i]="MeltLock";		param.CategoryInt[i]=5;
			param.ParamInt[i,0]=   0;		param.ParamInt[i,1]=128;		param.ParamInt[i,2]=  0; i++;
			param.NameInt[i]="NoiseA";		param.CategoryInt[i]=5;
			param.ParamInt[i,0]=  0;		param.ParamInt[i,1]=  0;		param.ParamInt[i,2]=  0; i++;
			param.NameInt[i]="NoiseF";		param.CategoryInt[i]=5;
			param.ParamInt[i,0]= 50;		param.ParamInt[i,1]= 50;		param.ParamInt[i,2]= 50; i++;
			param.NumberOfTable=6;
			i=0;
			param.NameTable[i]="Merge[]";		param.CategoryTable[i]=5;
			param.ParamTable[i,0,0]=  0;		param.ParamTable[i,1,0]=  0;			param.ParamTable[i,2,0]=  0;
			param.ParamTable[i,0,1]=  0;		param.ParamTable[i,1,1]=  0;			param.ParamTable[i,2,1]=  0;
			param.ParamTable[i,0,2]=  0;		param.ParamTable[i,1,2]=  0;			param.ParamTable[i,2,2]=  0;
			param.ParamTable[i,0,3]=100;		param.ParamTable[i,1,3]=100;			param.ParamTable[i,2,3]=100; i++;
			param.NameTable[i]="Space[f]";		param.CategoryTable[i]=5;
			param.ParamTable[i,0,0]= 20;		param.ParamTable[i,1,0]= 20;			param.ParamTable[i,2,0]= 20;
			param.ParamTable[i,0,1]=100;		param.ParamTable[i,1,1]=100;			param.ParamTable[i,2,1]=100;
			// In "Space[f]", column 2 differs from columns 0 and 1 in its last two values (100 and
			// 50).
			param.ParamTable[i,0,2]=  0;		param.ParamTable[i,1,2]=  0;			param.ParamTable[i,2,2]=100;
			param.ParamTable[i,0,3]=100;		param.ParamTable[i,1,3]=100;			param.ParamTable[i,2,3]= 50; i++;
			param.NameTable[i]="Scale[f]";		param.CategoryTable[i]=5;
			param.ParamTable[i,0,0]= 20;		param.ParamTable[i,1,0]= 20;			param.ParamTable[i,2,0]= 20;
			param.ParamTable[i,0,1]=100;		param.ParamTable[i,1,1]=100;			param.ParamTable[i,2,1]=100;
			param.ParamTable[i,0,2]=  0;		param.ParamTable[i,1,2]=  0;			param.ParamTable[i,2,2]=  0;
			param.ParamTable[i,0,3]=100;		param.ParamTable[i,1,3]=100;			param.ParamTable[i,2,3]=100; i++;
			param.NameTable[i]="Erosion[f]";		param.CategoryTable[i]=5;
			param.ParamTable[i,0,0]= 20;		param.ParamTable[i,1,0]= 20;			param.ParamTable[i,2,0]= 20;
			param.ParamTable[i,0,1]=100;		param.ParamTable[i,1,1]=100;			param.ParamTable[i,2,1]=100;
			param.ParamTable[i,0,2]=  0;		param.ParamTable[i,1,2]=  0;			param.ParamTable[i,2,2]=  0;
			param.ParamTable[i,0,3]=100;		param.ParamTable[i,1,3]=100;			param.ParamTable[i,2,3]=100; i++;
			param.NameTable[i]="Melt[f]";		param.CategoryTable[i]=5;
			param.ParamTable[i,0,0]= 20;		param.ParamTable[i,1,0]= 20;			param.ParamTable[i,2,0]= 20;
			param.ParamTable[i,0,1]=100;		param.ParamTable[i,1,1]=100;			param.ParamTable[i,2,1]=100;
			param.ParamTable[i,0,2]=  0;		param.ParamTable[i,1,2]=  0;			param.ParamTable[i,2,2]=  0;
			param.ParamTable[i,0,3]=100;		param.ParamTable[i,1,3]=100;			param.ParamTable[i,2,3]=100; i++;
			param.NameTable[i]="Noise[f]";		param.CategoryTable[i]=5;
			param.ParamTable[i,0,0]= 20;		param.ParamTable[i,1,0]= 20;			param.ParamTable[i,2,0]= 20;
			param.ParamTable[i,0,1]= -1;		param.ParamTable[i,1,1]= -1;			param.ParamTable[i,2,1]= -1;
			param.ParamTable[i,0,2]=100;		param.ParamTable[i,1,2]=100;			param.ParamTable[i,2,2]=100;
			param.ParamTable[i,0,3]=  0;		param.ParamTable[i,1,3]=  0;			param.ParamTable[i,2,3]=  0; i++;

		}
		public void		DefaultLine(VpProcSt param) {
			// Thirty integers with only "Layer" in category 0, and three tables.
			param.NameProc="Line";
			param.NumberOfInt=30;
			int i=0;
			param.NameInt[i]="Layer";			param.CategoryInt[i]=0;
			param.ParamInt[i,1]=2;		i++;
			param.NameInt[i]="Taper";			param.CategoryInt[i]=5;
			param.ParamInt[i,0]=  0;		param.ParamInt[i,1]=  0;		param.ParamInt[i,2]= 16; i++;
			param.NameInt[i]="WightF";			param.CategoryInt[i]=5;
			param.ParamInt[i,0]=  0;		param.ParamInt[i,1]= 10;		param.ParamInt[i,2]=  0; i++;
			param.NameInt[i]="WightE";			param.CategoryInt[i]=5;
			param.ParamInt[i,0]= 0;			param.ParamInt[i,1]= 10;		param.ParamInt[i,2]=  0; i++;
			param.NameInt[i]="MinFocus";		param.CategoryInt[i]=5;
			param.ParamInt[i,0]=  0;		param.ParamInt[i,1]=  0;		param.ParamInt[i,2]=  0; i++;
			param.NameInt[i]="MaxFocus";			param.CategoryInt[i]=5;
			param.ParamInt[i,0]=  0;		param.ParamInt[i,1]=PROC_MAX;	param.ParamInt[i,2]=  0; i++;
			param.NameInt[i]="MinLight";		param.CategoryInt[i]=5;
			param.ParamInt[i,0]=  0;		param.ParamInt[i,1]=  0;		param.ParamInt[i,2]=  0; i++;
			param.NameInt[i]="MaxLight";		param.CategoryInt[i]=5;
			param.ParamInt[i,0]=  0;		param.ParamInt[i,1]=PROC_MAX;	param.ParamInt[i,2]=  0; i++;
			param.NameInt[i]="MinRadius";		param.CategoryInt[i]=5;
			param.ParamInt[i,0]=  1;		param.ParamInt[i,1]=  1;		param.ParamInt[i,2]=  1; i++;
			param.NameInt[i]="MaxRadius";		param.CategoryInt[i]=5;
			param.ParamInt[i,0]=100;		param.ParamInt[i,1]=100;		param.ParamInt[i,2]=100; i++;
			param.NameInt[i]="MinLength";		param.CategoryInt[i]=5;
			param.ParamInt[i,0]=  0;		param.ParamInt[i,1]=100;		param.ParamInt[i,2]=  0; i++;
			param.NameInt[i]="MeltPowerL";		param.CategoryInt[i]=5;
			param.ParamInt[i,0]= 0;			param.ParamInt[i,1]= 10;		param.ParamInt[i,2]=  0; i++;
			param.NameInt[i]="MeltPowerH";		param.CategoryInt[i]=5;
			param.ParamInt[i,0]= 0;			param.ParamInt[i,1]=  1;		param.ParamInt[i,2]=  0; i++;
			param.NameInt[i]="MeltAngleL";		param.CategoryInt[i]=5;
			param.ParamInt[i,0]= 0;			param.ParamInt[i,1]=  0;		param.ParamInt[i,2]=  0; i++;
			param.NameInt[i]="MeltAngleH";		param.CategoryInt[i]=5;
			param.ParamInt[i,0]= 0;			param.ParamInt[i,1]=-70;		param.ParamInt[i,2]=  0; i++;
			param.NameInt[i]="MeltLock";		param.CategoryInt[i]=5;
			param.ParamInt[i,0]=  0;		param.ParamInt[i,1]=128;		param.ParamInt[i,2]=  0; i++;
			param.NameInt[i]="MeltRadius";		param.CategoryInt[i]=5;
			param.ParamInt[i,0]= 10;		param.ParamInt[i,1]= 10;		param.ParamInt[i,2]= 10; i++;
			param.NameInt[i]="SpiralL";			param.CategoryInt[i]=5;
			param.ParamInt[i,0]=  0;		param.ParamInt[i,1]=  0;		param.ParamInt[i,2]=  0; i++;
			param.NameInt[i]="SpiralH";			param.CategoryInt[i]=5;
			param.ParamInt[i,0]=  0;		param.ParamInt[i,1]=  0;		param.ParamInt[i,2]=  0; i++;
			param.NameInt[i]="ThornMinL";		param.CategoryInt[i]=5;
			param.ParamInt[i,0]= 0;			param.ParamInt[i,1]=  0;		param.ParamInt[i,2]= 16; i++;
			param.NameInt[i]="ThornMaxL";		param.CategoryInt[i]=5;
			param.ParamInt[i,0]= 0;			param.ParamInt[i,1]=  0;		param.ParamInt[i,2]=  0; i++;
			param.NameInt[i]="ThornLenL";		param.CategoryInt[i]=5;
			param.ParamInt[i,0]= 0;			param.ParamInt[i,1]=  4;		param.ParamInt[i,2]=  0; i++;
			param.NameInt[i]="ThornLenH";		param.CategoryInt[i]=5;
			param.ParamInt[i,0]= 0;			param.ParamInt[i,1]=  4;		param.ParamInt[i,2]=  0; i++;
			param.NameInt[i]="ThornStepL";		param.CategoryInt[i]=5;
			param.ParamInt[i,0]= 0;			param.ParamInt[i,1]=400;		param.ParamInt[i,2]=  0; i++;
			param.NameInt[i]="ThornStepH";		param.CategoryInt[i]=5;
			param.ParamInt[i,0]= 0;			param.ParamInt[i,1]= 10;		param.ParamInt[i,2]=  0; i++;
			param.NameInt[i]="ToneStep";		param.CategoryInt[i]=5;
			param.ParamInt[i,0]= 0;			param.ParamInt[i,1]=  0;		param.ParamInt[i,2]= 16; i++;
			param.NameInt[i]="ToneOccupy";		param.CategoryInt[i]=5;
			param.ParamInt[i,0]= 0;			param.ParamInt[i,1]=160;		param.ParamInt[i,2]=  0; i++;
			param.NameInt[i]="ToneFractalDim";	param.CategoryInt[i]=5;
			param.ParamInt[i,0]= 0;			param.ParamInt[i,1]=50;			param.ParamInt[i,2]=  0; i++;
			param.NameInt[i]="ToneFractalPower";	param.CategoryInt[i]=5;
			param.ParamInt[i,0]= 0;			param.ParamInt[i,1]=512;		param.ParamInt[i,2]=  0; i++;
			param.NameInt[i]="ColorA";			param.CategoryInt[i]=5;
			param.ParamInt[i,0]=80;			param.ParamInt[i,1]=90;			param.ParamInt[i,2]=100; i++;

			param.NumberOfTable=3;
			i=0;
			param.NameTable[i]="MinEdge[f]";		param.CategoryTable[i]=5;
			param.ParamTable[i,0,0]= 20;		param.ParamTable[i,1,0]=  20;			param.ParamTable[i,2,0]= 20;
			// In "MinEdge[f]" and "Taper[]", column 1 differs from columns 0 and 2: values 1 and 2
			// are 0 instead of 100, and value 3 is 100 instead of 50.
			param.ParamTable[i,0,1]=100;		param.ParamTable[i,1,1]=  0;			param.ParamTable[i,2,1]=100;
			param.ParamTable[i,0,2]=100;		param.ParamTable[i,1,2]=  0;			param.ParamTable[i,2,2]=100;
			param.ParamTable[i,0,3]= 50;		param.ParamTable[i,1,3]=100;			param.ParamTable[i,2,3]= 50; i++;
			param.NameTable[i]="Taper[]";		param.CategoryTable[i]=5;
			param.ParamTable[i,0,0]= 20;		param.ParamTable[i,1,0]=  20;			param.ParamTable[i,2,0]= 20;
			param.ParamTable[i,0,1]=100;		param.ParamTable[i,1,1]=  0;			param.ParamTable[i,2,1]=100;
			param.ParamTable[i,0,2]=100;		param.ParamTable[i,1,2]=  0;			param.ParamTable[i,2,2]=100;
			param.ParamTable[i,0,3]= 50;		param.ParamTable[i,1,3]=100;			param.ParamTable[i,2,3]= 50; i++;
			param.NameTable[i]="Melt[f]";		param.CategoryTable[i]=5;
			param.ParamTable[i,0,0]= 20;		param.ParamTable[i,1,0]= 20;			param.ParamTable[i,2,0]= 20;
			param.ParamTable[i,0,1]=100;		param.ParamTable[i,1,1]=100;			param.ParamTable[i,2,1]=100;
			param.ParamTable[i,0,2]=100;		param.ParamTable[i,1,2]=  0;			param.ParamTable[i,2,2]=100;
			param.ParamTable[i,0,3]= 50;		param.ParamTable[i,1,3]=100;			param.ParamTable[i,2,3]= 50; i++;

		}
		public void		DefaultRender(VpProcSt param) {
			// Eight integers with "Type" and "Layer" in category 0, and one table.
			param.NameProc="Render";
			param.NumberOfInt=8;
			int i=0;
			param.NameInt[i]="Type";			param.CategoryInt[i]=0;
			param.ParamInt[i,1]=0;		i++;
			param.NameInt[i]="Layer";			param.CategoryInt[i]=0;
			param.ParamInt[i,1]=127;	i++;
			param.NameInt[i]="MinFocus";		param.CategoryInt[i]=5;
			// Column 1 of "MinFocus" is 0 while columns 0 and 2 are 100; InitRequest would set all
			// three to 0.
			param.ParamInt[i,0]=100;		param.ParamInt[i,1]=0;		param.ParamInt[i,2]=100; i++;
			param.NameInt[i]="MaxFocus";		param.CategoryInt[i]=5;
			param.ParamInt[i,0]=100;		param.ParamInt[i,1]=PROC_MAX;		param.ParamInt[i,2]=100; i++;
			param.NameInt[i]="WriteToCode";		param.CategoryInt[i]=5;
			param.ParamInt[i,0]= 0;			param.ParamInt[i,1]=  0;		param.ParamInt[i,2]=  0; i++;
			param.NameInt[i]="ShadowWight";			param.CategoryInt[i]=5;
			param.ParamInt[i,0]=100;		param.ParamInt[i,1]=0;		param.ParamInt[i,2]=100; i++;
			param.NameInt[i]="ShadowDist";			param.CategoryInt[i]=5;
			param.ParamInt[i,0]=100;		param.ParamInt[i,1]=0;		param.ParamInt[i,2]=100; i++;
			param.NameInt[i]="ShadowDiffuse";			param.CategoryInt[i]=5;
			param.ParamInt[i,0]=100;		param.ParamInt[i,1]=0;		param.ParamInt[i,2]=100; i++;
			param.NumberOfTable=1;
			i=0;
			param.NameTable[i]="Wight[f]";		param.CategoryTable[i]=5;
			param.ParamTable[i,0,0]= 20;		param.ParamTable[i,1,0]= 20;			param.ParamTable[i,2,0]= 20;
			param.ParamTable[i,0,1]=100;		param.ParamTable[i,1,1]=100;			param.ParamTable[i,2,1]=100;
			param.ParamTable[i,0,2]=100;		param.ParamTable[i,1,2]=100;			param.ParamTable[i,2,2]=100;
			param.ParamTable[i,0,3]= 50;		param.ParamTable[i,1,3]=100;			param.ParamTable[i,2,3]= 50; i++;

		}
		public void		DefaultBlot(VpProcSt param) {
			// Six integers and seven tables, all category 5, so Default copies no columns for this
			// procedure.
			param.NameProc="Blot";
			param.NumberOfInt=6;
			int i=0;
			param.NameInt[i]="Loops";		param.CategoryInt[i]=5;
			param.ParamInt[i,0]= 10;		param.ParamInt[i,1]= 15;		param.ParamInt[i,2]= 20; i++;
			param.NameInt[i]="Length(A)";		param.CategoryInt[i]=5;
			// Column 0 of "Length(A)" is PROC_MAX, while columns 1 and 2 are 512 and 1024.
			param.ParamInt[i,0]=PROC_MAX;	param.ParamInt[i,1]=512;	param.ParamInt[i,2]=1024; i++;
			param.NameInt[i]="Length(D)";		param.CategoryInt[i]=5;
			param.ParamInt[i,0]=  5;		param.ParamInt[i,1]=  5;		param.ParamInt[i,2]=  5; i++;
			param.NameInt[i]="Refresh";		param.CategoryInt[i]=5;
			param.ParamInt[i,0]=  5;		param.ParamInt[i,1]=  5;		param.ParamInt[i,2]=  5; i++;
			param.NameInt[i]="FractalDim(A)";		param.CategoryInt[i]=5;
			param.ParamInt[i,0]= 20;		param.ParamInt[i,1]= 20;		param.ParamInt[i,2]= 20; i++;
			// The name "Fractal Dim(D)" contains a space and is used verbatim in the stored keys.
			// For the first procedure, column 1 is stored as "0.Fractal Dim(D).1".
			param.NameInt[i]="Fractal Dim(D)";		param.CategoryInt[i]=5;
			param.ParamInt[i,0]= 80;		param.ParamInt[i,1]= 80;		param.ParamInt[i,2]= 80; i++;
			param.NumberOfTable=7;
			i=0;
			param.NameTable[i]="Wight(A)[f]";	param.CategoryTable[i]=5;
			param.ParamTable[i,0,0]= 10;		param.ParamTable[i,1,0]= 10;			param.ParamTable[i,2,0]= 10;
			param.ParamTable[i,0,1]=100;		param.ParamTable[i,1,1]=100;			param.ParamTable[i,2,1]=100;
			param.ParamTable[i,0,2]= 50;		param.ParamTable[i,1,2]= 70;			param.ParamTable[i,2,2]= 80;
			param.ParamTable[i,0,3]= 30;		param.ParamTable[i,1,3]= 40;			param.ParamTable[i,2,3]= 50; i++;
			param.NameTable[i]="Wight(A)[e]";	param.CategoryTable[i]=5;
			param.ParamTable[i,0,0]= 30;		param.ParamTable[i,1,0]= 30;			param.ParamTable[i,2,0]= 30;
			param.ParamTable[i,0,1]= 50;		param.ParamTable[i,1,1]= 50;			param.ParamTable[i,2,1]= 50;
			param.ParamTable[i,0,2]=  0;		param.ParamTable[i,1,2]=  0;			param.ParamTable[i,2,2]=  0;
			param.ParamTable[i,0,3]= 90;		param.ParamTable[i,1,3]= 90;			param.ParamTable[i,2,3]= 90; i++;
			param.NameTable[i]="Apply(A)[f]";	param.CategoryTable[i]=5;
			param.ParamTable[i,0,0]=  0;		param.ParamTable[i,1,0]=  0;			param.ParamTable[i,2,0]=  0;
			param.ParamTable[i,0,1]=100;		param.ParamTable[i,1,1]=100;			param.ParamTable[i,2,1]=100;
			param.ParamTable[i,0,2]= 80;		param.ParamTable[i,1,2]= 80;			param.ParamTable[i,2,2]= 80;
			param.ParamTable[i,0,3]= 40;		param.ParamTable[i,1,3]= 50;			param.ParamTable[i,2,3]= 60; i++;
			param.NameTable[i]="Wight(R)[f]";	param.CategoryTable[i]=5;
			param.ParamTable[i,0,0]= 20;		param.ParamTable[i,1,0]= 20;			param.ParamTable[i,2,0]= 20;
			param.ParamTable[i,0,1]=100;		param.ParamTable[i,1,1]=100;			param.ParamTable[i,2,1]=100;
			param.ParamTable[i,0,2]= 70;		param.ParamTable[i,1,2]= 70;			param.ParamTable[i,2,2]= 70;
			param.ParamTable[i,0,3]= 65;		param.ParamTable[i,1,3]= 65;			param.ParamTable[i,2,3]= 65; i++;
			param.NameTable[i]="Wight(R)[e]";	param.CategoryTable[i]=5;
			param.ParamTable[i,0,0]= 20;		param.ParamTable[i,1,0]= 20;			param.ParamTable[i,2,0]= 20;
			param.ParamTable[i,0,1]=100;		param.ParamTable[i,1,1]=100;			param.ParamTable[i,2,1]=100;
			param.ParamTable[i,0,2]=  0;		param.ParamTable[i,1,2]=  0;			param.ParamTable[i,2,2]=  0;
			param.ParamTable[i,0,3]=  0;		param.ParamTable[i,1,3]=  0;			param.ParamTable[i,2,3]=  0; i++;
			param.NameTable[i]="TblEdgeWight[e]";	param.CategoryTable[i]=5;
			param.ParamTable[i,0,0]= 40;		param.ParamTable[i,1,0]= 40;			param.ParamTable[i,2,0]= 40;
			param.ParamTable[i,0,1]= 40;		param.ParamTable[i,1,1]= 70;			param.ParamTable[i,2,1]= 70;
			param.ParamTable[i,0,2]=100;		param.ParamTable[i,1,2]=100;			param.ParamTable[i,2,2]=100;
			param.ParamTable[i,0,3]=  0;		param.ParamTable[i,1,3]=  0;			param.ParamTable[i,2,3]=  0; i++;
			param.NameTable[i]="TblEdgeContrast[]";	param.CategoryTable[i]=5;
			param.ParamTable[i,0,0]= 20;		param.ParamTable[i,1,0]= 20;			param.ParamTable[i,2,0]= 20;
			param.ParamTable[i,0,1]=  0;		param.ParamTable[i,1,1]=  0;			param.ParamTable[i,2,1]=  0;
			param.ParamTable[i,0,2]=  0;		param.ParamTable[i,1,2]=  0;			param.ParamTable[i,2,2]=  0;
			param.ParamTable[i,0,3]=100;		param.ParamTable[i,1,3]=100;			param.ParamTable[i,2,3]=100; i++;

		}
		public void		DefaultBrush(VpProcSt param) {
			// Twenty-six integers, the first five in category 0, and two tables.
			param.NameProc="Brush";
			param.NumberOfInt=26;
			int i=0;
			param.NameInt[i]="ID";					param.CategoryInt[i]=0;
			param.ParamInt[i,1]=0;			i++;
			param.NameInt[i]="Order";				param.CategoryInt[i]=0;
			param.ParamInt[i,1]=1;			i++;
			param.NameInt[i]="DoAntiAlias";			param.CategoryInt[i]=0;
			param.ParamInt[i,1]=1;			i++;
			param.NameInt[i]="MaskingMode";			param.CategoryInt[i]=0;
			param.ParamInt[i,1]=0;			i++;
			param.NameInt[i]="ContrastMode";		param.CategoryInt[i]=0;
			param.ParamInt[i,1]=0;			i++;
			param.NameInt[i]="Scale";				param.CategoryInt[i]=5;
			// "Scale" and "MinLength" are also defined by other procedures. Keys are prefixed with
			// the procedure index, so the same name never collides across procedures.
			param.ParamInt[i,0]=200;		param.ParamInt[i,1]=200;		param.ParamInt[i,2]=200; i++;
			param.NameInt[i]="ScalePower";			param.CategoryInt[i]=5;
			param.ParamInt[i,0]=1000;		param.ParamInt[i,1]=1000;		param.ParamInt[i,2]=1000; i++;
			param.NameInt[i]="MinLength";			param.CategoryInt[i]=5;
			param.ParamInt[i,0]=  4;		param.ParamInt[i,1]=  4;		param.ParamInt[i,2]=  4; i++;
			param.NameInt[i]="Wight";				param.CategoryInt[i]=5;
			param.ParamInt[i,0]=100;		param.ParamInt[i,1]=100;		param.ParamInt[i,2]=100; i++;
			param.NameInt[i]="TexPow";				param.CategoryInt[i]=5;
			param.ParamInt[i,0]= 50;		param.ParamInt[i,1]=100;		param.ParamInt[i,2]=150; i++;
			param.NameInt[i]="WaveAmp";				param.CategoryInt[i]=5;
			param.ParamInt[i,0]= 10;		param.ParamInt[i,1]= 20;		param.ParamInt[i,2]= 30; i++;
			param.NameInt[i]="WaveFrq";				param.CategoryInt[i]=5;
			param.ParamInt[i,0]=100;		param.ParamInt[i,1]=100;		param.ParamInt[i,2]=100; i++;
			param.NameInt[i]="MinF";				param.CategoryInt[i]=5;
			param.ParamInt[i,0]=  0;		param.ParamInt[i,1]=  0;		param.ParamInt[i,2]=  0; i++;
			param.NameInt[i]="MaxF";				param.CategoryInt[i]=5;
			param.ParamInt[i,0]=PROC_MAX;	param.ParamInt[i,1]=PROC_MAX;	param.ParamInt[i,2]=PROC_MAX; i++;
			param.NameInt[i]="MinL";				param.CategoryInt[i]=5;
			param.ParamInt[i,0]=  0;		param.ParamInt[i,1]=  0;		param.ParamInt[i,2]=  0; i++;
			param.NameInt[i]="MaxL";				param.CategoryInt[i]=5;
			param.ParamInt[i,0]=PROC_MAX;	param.ParamInt[i,1]=PROC_MAX;	param.ParamInt[i,2]=PROC_MAX; i++;
			param.NameInt[i]="RandRGB";				param.CategoryInt[i]=4;
			param.ParamInt[i,0]=  5;		param.ParamInt[i,1]= 10;		param.ParamInt[i,2]= 15; i++;
			param.NameInt[i]="RandH";				param.CategoryInt[i]=4;
			param.ParamInt[i,0]=  0;		param.ParamInt[i,1]=  0;		param.ParamInt[i,2]=  0; i++;
			param.NameInt[i]="RandC";				param.CategoryInt[i]=4;
			param.ParamInt[i,0]=  0;		param.ParamInt[i,1]=  0;		param.ParamInt[i,2]=  0; i++;
			param.NameInt[i]="RandLU";				param.CategoryInt[i]=4;
			param.ParamInt[i,0]=  0;		param.ParamInt[i,1]=  0;		param.ParamInt[i,2]=  0; i++;
			param.NameInt[i]="RandLD";				param.CategoryInt[i]=4;
			param.ParamInt[i,0]=  0;		param.ParamInt[i,1]=  0;		param.ParamInt[i,2]=  0; i++;
			param.NameInt[i]="AddH";				param.CategoryInt[i]=4;
			param.ParamInt[i,0]=  0;		param.ParamInt[i,1]=  0;		param.ParamInt[i,2]=  0; i++;
			param.NameInt[i]="AddL";				param.CategoryInt[i]=4;
			param.ParamInt[i,0]=  0;		param.ParamInt[i,1]=  0;		param.ParamInt[i,2]=  0; i++;
			param.NameInt[i]="AddC";				param.CategoryInt[i]=4;
			param.ParamInt[i,0]=  0;		param.ParamInt[i,1]=  0;		param.ParamInt[i,2]=  0; i++;
			param.NameInt[i]="EscWight";			param.CategoryInt[i]=5;
			param.ParamInt[i,0]=  0;		param.ParamInt[i,1]=  0;		param.ParamInt[i,2]=  0; i++;
			param.NameInt[i]="EscTexture";			param.CategoryInt[i]=5;
			param.ParamInt[i,0]=  0;		param.ParamInt[i,1]=  0;		param.ParamInt[i,2]=  0; i++;

			param.NumberOfTable=2;
			i=0;
			param.NameTable[i]="Contrast[]";		param.CategoryTable[i]=4;
			param.ParamTable[i,0,0]=  0;		param.ParamTable[i,1,0]=  0;		param.ParamTable[i,2,0]=  0;
			// Column 1 of "Contrast[]" has a value 1 of -50. DevelopConvertTable therefore expands
			// all three rows of this table as identity, while Default builds a curve with side 0
			// and mid -0.5.
			param.ParamTable[i,0,1]= 50;		param.ParamTable[i,1,1]=- 50;		param.ParamTable[i,2,1]= 50;
			param.ParamTable[i,0,2]=  0;		param.ParamTable[i,1,2]=  0;		param.ParamTable[i,2,2]=  0;
			param.ParamTable[i,0,3]=100;		param.ParamTable[i,1,3]=100;		param.ParamTable[i,2,3]=100; i++;
			param.NameTable[i]="Texture[f]";		param.CategoryTable[i]=5;
			param.ParamTable[i,0,0]=  0;		param.ParamTable[i,1,0]=  0;		param.ParamTable[i,2,0]=  0;
			param.ParamTable[i,0,1]=  0;		param.ParamTable[i,1,1]= -1;		param.ParamTable[i,2,1]=  0;
			param.ParamTable[i,0,2]=  0;		param.ParamTable[i,1,2]=100;		param.ParamTable[i,2,2]=  0;
			param.ParamTable[i,0,3]=  0;		param.ParamTable[i,1,3]=100;		param.ParamTable[i,2,3]=  0; i++;
		}
		public void		DefaultBrushWipe(VpProcSt param) {
			// Eleven integers, with "Direction" and "SkipVector" in category 0, and four tables in
			// category 5.
			param.NameProc="BrushWipe";
			param.NumberOfInt=11;
			int i=0;
			param.NameInt[i]="Direction";		param.CategoryInt[i]=0;
			param.ParamInt[i,1]=0;			i++;
			param.NameInt[i]="Probably";		param.CategoryInt[i]=5;
			param.ParamInt[i,0]=100;		param.ParamInt[i,1]=100;		param.ParamInt[i,2]=100; i++;
			param.NameInt[i]="StepX";		param.CategoryInt[i]=5;
			param.ParamInt[i,0]= 50;		param.ParamInt[i,1]= 50;		param.ParamInt[i,2]= 50; i++;
			param.NameInt[i]="StepY";		param.CategoryInt[i]=5;
			param.ParamInt[i,0]= 50;		param.ParamInt[i,1]= 50;		param.ParamInt[i,2]= 50; i++;
			param.NameInt[i]="RandX";		param.CategoryInt[i]=5;
			param.ParamInt[i,0]= 50;		param.ParamInt[i,1]= 50;		param.ParamInt[i,2]= 50; i++;
			param.NameInt[i]="RandY";		param.CategoryInt[i]=5;
			param.ParamInt[i,0]= 50;		param.ParamInt[i,1]= 50;		param.ParamInt[i,2]= 50; i++;
			param.NameInt[i]="MinSkipProb";		param.CategoryInt[i]=5;
			param.ParamInt[i,0]=  1;		param.ParamInt[i,1]=  1;		param.ParamInt[i,2]=  1; i++;
			param.NameInt[i]="MaxSkipProb";		param.CategoryInt[i]=5;
			param.ParamInt[i,0]= 10;		param.ParamInt[i,1]= 10;		param.ParamInt[i,2]= 10; i++;
			param.NameInt[i]="NoiseF";		param.CategoryInt[i]=5;
			param.ParamInt[i,0]=  0;		param.ParamInt[i,1]=  0;		param.ParamInt[i,2]=  0; i++;
			param.NameInt[i]="DitherDivide";		param.CategoryInt[i]=5;
			param.ParamInt[i,0]=  1;		param.ParamInt[i,1]=  1;		param.ParamInt[i,2]=  1; i++;
			param.NameInt[i]="SkipVector";		param.CategoryInt[i]=0;
			param.ParamInt[i,1]=0;			i++;
			param.NumberOfTable=4;
			i=0;
			param.NameTable[i]="MinVariance[f]";	param.CategoryTable[i]=5;
			param.ParamTable[i,0,0]=  0;		param.ParamTable[i,1,0]=  0;		param.ParamTable[i,2,0]=  0;
			// A value 1 of -1 in column 1 of the first three tables marks them for identity
			// expansion in DevelopConvertTable. "PeripheralProb[]" has no negative value 1 and
			// gets curves.
			param.ParamTable[i,0,1]=  0;		param.ParamTable[i,1,1]= -1;		param.ParamTable[i,2,1]=  0;
			param.ParamTable[i,0,2]=  0;		param.ParamTable[i,1,2]=  0;		param.ParamTable[i,2,2]=  0;
			param.ParamTable[i,0,3]=  0;		param.ParamTable[i,1,3]=  0;		param.ParamTable[i,2,3]=  0; i++;
			param.NameTable[i]="MaxVariance[f]";	param.CategoryTable[i]=5;
			param.ParamTable[i,0,0]=  0;		param.ParamTable[i,1,0]=  0;		param.ParamTable[i,2,0]=  0;
			param.ParamTable[i,0,1]=  0;		param.ParamTable[i,1,1]= -1;		param.ParamTable[i,2,1]=  0;
			param.ParamTable[i,0,2]=  0;		param.ParamTable[i,1,2]=100;		param.ParamTable[i,2,2]=100;
			param.ParamTable[i,0,3]=  0;		param.ParamTable[i,1,3]=100;		param.ParamTable[i,2,3]=100; i++;
			param.NameTable[i]="SkipProb[f]";		param.CategoryTable[i]=5;
			param.ParamTable[i,0,0]= 10;		param.ParamTable[i,1,0]= 10;		param.ParamTable[i,2,0]= 10;
			param.ParamTable[i,0,1]=  0;		param.ParamTable[i,1,1]= -1;		param.ParamTable[i,2,1]=  0;
			param.ParamTable[i,0,2]=  0;		param.ParamTable[i,1,2]=  0;		param.ParamTable[i,2,2]=  0;
			param.ParamTable[i,0,3]=100;		param.ParamTable[i,1,3]=100;		param.ParamTable[i,2,3]=100; i++;
			param.NameTable[i]="PeripheralProb[]";	param.CategoryTable[i]=5;
			param.ParamTable[i,0,0]=  0;		param.ParamTable[i,1,0]=  0;		param.ParamTable[i,2,0]=  0;
			param.ParamTable[i,0,1]=  0;		param.ParamTable[i,1,1]=  0;		param.ParamTable[i,2,1]=  0;
			param.ParamTable[i,0,2]=100;		param.ParamTable[i,1,2]=100;		param.ParamTable[i,2,2]=100;
			param.ParamTable[i,0,3]=100;		param.ParamTable[i,1,3]=100;		param.ParamTable[i,2,3]=100; i++;
		}
		public void		DefaultBrushTrace(VpProcSt param) {
			// Four integers with "Mode" in category 0, and five tables.
			param.NameProc="BrushTrace";
			param.NumberOfInt=4;
			int i=0;
			param.NameInt[i]="Mode";		param.CategoryInt[i]=0;
			param.ParamInt[i,1]=3;			i++;
			param.NameInt[i]="Step";		param.CategoryInt[i]=5;
			param.ParamInt[i,0]=150;		param.ParamInt[i,1]=150;		param.ParamInt[i,2]=150; i++;
			param.NameInt[i]="Smooth";		param.CategoryInt[i]=5;
			param.ParamInt[i,0]= 10;		param.ParamInt[i,1]= 10;		param.ParamInt[i,2]= 10; i++;
			param.NameInt[i]="Diff";		param.CategoryInt[i]=5;
			param.ParamInt[i,0]=  0;		param.ParamInt[i,1]=  0;		param.ParamInt[i,2]=  0; i++;
			param.NumberOfTable=5;
			i=0;
			param.NameTable[i]="Step[f]";	param.CategoryTable[i]=5;
			param.ParamTable[i,0,0]= 30;		param.ParamTable[i,1,0]= 30;		param.ParamTable[i,2,0]= 30;
			param.ParamTable[i,0,1]=100;		param.ParamTable[i,1,1]=100;		param.ParamTable[i,2,1]=100;
			param.ParamTable[i,0,2]=100;		param.ParamTable[i,1,2]=100;		param.ParamTable[i,2,2]=100;
			param.ParamTable[i,0,3]= 50;		param.ParamTable[i,1,3]= 50;		param.ParamTable[i,2,3]= 50; i++;
			param.NameTable[i]="Length[f]";		param.CategoryTable[i]=5;
			param.ParamTable[i,0,0]= 50;		param.ParamTable[i,1,0]= 50;		param.ParamTable[i,2,0]= 50;
			param.ParamTable[i,0,1]=  0;		param.ParamTable[i,1,1]=  0;		param.ParamTable[i,2,1]=  0;
			param.ParamTable[i,0,2]=  0;		param.ParamTable[i,1,2]=  0;		param.ParamTable[i,2,2]=  0;
			param.ParamTable[i,0,3]=100;		param.ParamTable[i,1,3]=100;		param.ParamTable[i,2,3]=100; i++;
			param.NameTable[i]="Edge[f]";		param.CategoryTable[i]=5;
			param.ParamTable[i,0,0]= 10;		param.ParamTable[i,1,0]= 10;		param.ParamTable[i,2,0]= 10;
			param.ParamTable[i,0,1]=  0;		param.ParamTable[i,1,1]=  0;		param.ParamTable[i,2,1]=  0;
			param.ParamTable[i,0,2]=  0;		param.ParamTable[i,1,2]=  0;		param.ParamTable[i,2,2]=  0;
			param.ParamTable[i,0,3]=100;		param.ParamTable[i,1,3]=100;		param.ParamTable[i,2,3]=100; i++;
			param.NameTable[i]="ContrastRgb[d]";		param.CategoryTable[i]=5;
			param.ParamTable[i,0,0]= 10;		param.ParamTable[i,1,0]= 10;		param.ParamTable[i,2,0]= 10;
			param.ParamTable[i,0,1]=  0;		param.ParamTable[i,1,1]= -1;		param.ParamTable[i,2,1]=  0;
			param.ParamTable[i,0,2]=  0;		param.ParamTable[i,1,2]=  0;		param.ParamTable[i,2,2]=  0;
			param.ParamTable[i,0,3]=100;		param.ParamTable[i,1,3]=100;		param.ParamTable[i,2,3]=100; i++;
			param.NameTable[i]="ContrastHsl[d]";	param.CategoryTable[i]=5;
			// Column 1 of "ContrastHsl[d]" starts with 30 and ends with 10, unlike columns 0 and
			// 2.
			param.ParamTable[i,0,0]= 10;		param.ParamTable[i,1,0]= 30;		param.ParamTable[i,2,0]= 10;
			param.ParamTable[i,0,1]=  0;		param.ParamTable[i,1,1]= -1;		param.ParamTable[i,2,1]=  0;
			param.ParamTable[i,0,2]=  0;		param.ParamTable[i,1,2]=  0;		param.ParamTable[i,2,2]=  0;
			param.ParamTable[i,0,3]=100;		param.ParamTable[i,1,3]= 10;		param.ParamTable[i,2,3]=100; i++;

		}
		public void		DefaultDetail(VpProcSt param) {
			// Four integers with "Index" and "ContrastMode" in category 0, and seven tables whose
			// column 1 often differs from columns 0 and 2.
			param.NameProc="Detail";
			param.NumberOfInt=4;
			int i=0;
			param.NameInt[i]="Index";		param.CategoryInt[i]=0;
			param.ParamInt[i,1]=1;			i++;
			param.NameInt[i]="ContrastMode";	param.CategoryInt[i]=0;
			param.ParamInt[i,1]=0;			i++;
			param.NameInt[i]="FractalDim";		param.CategoryInt[i]=5;
			param.ParamInt[i,0]= 50;		param.ParamInt[i,1]= 50;		param.ParamInt[i,2]= 50; i++;
			param.NameInt[i]="FractalPower";	param.CategoryInt[i]=5;
			param.ParamInt[i,0]= 50;		param.ParamInt[i,1]= 50;		param.ParamInt[i,2]= 50; i++;

			param.NumberOfTable=7;
			i=0;
			// Names only need to differ as whole strings: "Edge[]" and "Edge[f]", like
			// "Distance[]" and "Distance[f]", produce different keys.
			param.NameTable[i]="Level[]";		param.CategoryTable[i]=5;
			param.ParamTable[i,0,0]=  0;		param.ParamTable[i,1,0]=  0;			param.ParamTable[i,2,0]=  0;
			param.ParamTable[i,0,1]=100;		param.ParamTable[i,1,1]= 50;			param.ParamTable[i,2,1]=100;
			param.ParamTable[i,0,2]=100;		param.ParamTable[i,1,2]=  0;			param.ParamTable[i,2,2]=100;
			param.ParamTable[i,0,3]= 50;		param.ParamTable[i,1,3]=100;			param.ParamTable[i,2,3]= 50; i++;
			param.NameTable[i]="Brush[]";		param.CategoryTable[i]=5;
			param.ParamTable[i,0,0]=  0;		param.ParamTable[i,1,0]=  0;			param.ParamTable[i,2,0]=  0;
			param.ParamTable[i,0,1]= 50;		param.ParamTable[i,1,1]= 50;			param.ParamTable[i,2,1]= 50;
			param.ParamTable[i,0,2]=  0;		param.ParamTable[i,1,2]=  0;			param.ParamTable[i,2,2]=  0;
			param.ParamTable[i,0,3]=100;		param.ParamTable[i,1,3]=100;			param.ParamTable[i,2,3]=100; i++;
			param.NameTable[i]="Edge[]";		param.CategoryTable[i]=5;
			param.ParamTable[i,0,0]= 30;		param.ParamTable[i,1,0]= 50;			param.ParamTable[i,2,0]= 30;
			param.ParamTable[i,0,1]=100;		param.ParamTable[i,1,1]= 50;			param.ParamTable[i,2,1]=100;
			param.ParamTable[i,0,2]=100;		param.ParamTable[i,1,2]=  0;			param.ParamTable[i,2,2]=100;
			param.ParamTable[i,0,3]= 50;		param.ParamTable[i,1,3]=100;			param.ParamTable[i,2,3]= 50; i++;
			param.NameTable[i]="Edge[f]";		param.CategoryTable[i]=5;
			param.ParamTable[i,0,0]= 50;		param.ParamTable[i,1,0]= 30;			param.ParamTable[i,2,0]= 50;
			param.ParamTable[i,0,1]=  0;		param.ParamTable[i,1,1]= 20;			param.ParamTable[i,2,1]=  0;
			param.ParamTable[i,0,2]=  0;		param.ParamTable[i,1,2]=  0;			param.ParamTable[i,2,2]=  0;
			param.ParamTable[i,0,3]=100;		param.ParamTable[i,1,3]=100;			param.ParamTable[i,2,3]=100; i++;
			param.NameTable[i]="Distance[]";		param.CategoryTable[i]=5;
			param.ParamTable[i,0,0]= 10;		param.ParamTable[i,1,0]= 80;			param.ParamTable[i,2,0]= 10;
			param.ParamTable[i,0,1]=  0;		param.ParamTable[i,1,1]= 80;			param.ParamTable[i,2,1]=  0;
			param.ParamTable[i,0,2]=  0;		param.ParamTable[i,1,2]=  0;			param.ParamTable[i,2,2]=  0;
			param.ParamTable[i,0,3]=100;		param.ParamTable[i,1,3]=100;			param.ParamTable[i,2,3]=100; i++;
			param.NameTable[i]="Distance[f]";		param.CategoryTable[i]=5;
			param.ParamTable[i,0,0]= 50;		param.ParamTable[i,1,0]= 50;			param.ParamTable[i,2,0]= 50;
			param.ParamTable[i,0,1]=  0;		param.ParamTable[i,1,1]= 80;			param.ParamTable[i,2,1]=  0;
			param.ParamTable[i,0,2]=  0;		param.ParamTable[i,1,2]=  0;			param.ParamTable[i,2,2]=  0;
			param.ParamTable[i,0,3]=100;		param.ParamTable[i,1,3]=100;			param.ParamTable[i,2,3]=100; i++;
			param.NameTable[i]="Contrast[]";		param.CategoryTable[i]=5;
			param.ParamTable[i,0,0]=  0;		param.ParamTable[i,1,0]=  0;			param.ParamTable[i,2,0]=  0;
			param.ParamTable[i,0,1]= 50;		param.ParamTable[i,1,1]= 50;			param.ParamTable[i,2,1]= 50;
			param.ParamTable[i,0,2]=  0;		param.ParamTable[i,1,2]=  0;			param.ParamTable[i,2,2]=  0;
			param.ParamTable[i,0,3]=100;		param.ParamTable[i,1,3]=100;			param.ParamTable[i,2,3]=100; i++;
		}
		/// <summary>指定手続き名から対応する手続きコードを返す
		/// </summary>
		public int		ProcCode(string procName) {
			// Looks the name up among the inherited NameProc entries from PROC_INVALID+1 through
			// PROC_DETAIL and returns the CodeProc entry at the same index. When nothing matches,
			// CodeProc[0] is returned.
			int	i;
			for(i=PROC_INVALID+1;i<PROC_DETAIL+1;i++) {
				// string.Compare with two arguments is case-sensitive and culture-sensitive, so
				// "color" does not match "Color".
				if(string.Compare(NameProc[i],procName)==0) {return CodeProc[i];}
			}
			// This fallback also covers the name "unknown" that LoadSourceCore uses when a
			// procedure name is absent.
			return	CodeProc[0];
		}
		/// <summary>argumentにロードされた動画構成データソースをProcedureに取り込む
		/// </summary>
		public bool		LoadSourceCore(CoreFileData filedata) {
			// If Argument.LoadCore fails, false is returned before any state changes. Otherwise
			// the header and the procedure list are replaced from Argument.
			if(!Argument.LoadCore(filedata)) {return false;}
			// ヘッダロード
			GetHeader(Argument);
			// 手続きロード
			NumberOfProcedure=CoreMath.Min(VpProcManager.PROC_MAX,Argument.Get("NumberOfProcedure",0));
			// The stored count, with a fallback of 0, was capped at PROC_MAX on the line above.
			// The cursor restarts at slot 0 even when the list is empty.
			PointOfProcedure=0;
			if(NumberOfProcedure>0) {
				// The array only grows here, never shrinks, so entries beyond the new count are
				// left from earlier use.
				if(NumberOfProcedure>Procedure.Length) {Array.Resize<VpProcSt>(ref Procedure,NumberOfProcedure);}
				for(int i=0;i<NumberOfProcedure;i++) {
					int		j,k,l;
					string	name;
					// The stored name, read with fallback "unknown", is turned into a code through
					// ProcCode. A name that matches nothing gives CodeProc[0].
					Argument.Get(string.Format("{0}.ProcedureName",i),"unknown",out name,32,false);
					Procedure[i].ProcedureCode=ProcCode(name);
					// 初期値を設定
					Default(Procedure[i]);
					// 引数を上書き
					for(j=0;j<Procedure[i].NumberOfInt;j++) {
						// Default ran first, and each value is read with its current value as the
						// fallback, so a key missing from the file keeps the default. The key
						// joins index, parameter name and column: for example "0.Scale.2" is
						// column 2 of Ground's "Scale" in the first procedure.
						for(k=0;k<3;k++) {
							Procedure[i].ParamInt[j,k]=Argument.Get(
								string.Format("{0}.{1}.{2}",i,Procedure[i].NameInt[j],k),Procedure[i].ParamInt[j,k]);
						}
					}
					for(j=0;j<Procedure[i].NumberOfTable;j++) {
						for(k=0;k<3;k++) {
							for(l=0;l<4;l++) {
								// Table values add one more segment for the value index; for
								// example "2.Wight[f].1.3".
								Procedure[i].ParamTable[j,k,l]=Argument.Get(
									string.Format("{0}.{1}.{2}.{3}",i,Procedure[i].NameTable[j],k,l),Procedure[i].ParamTable[j,k,l]);
							}
							// The expansion for column k starts as the identity ramp and is passed
							// to Argument.Get as both fallback and destination. Whatever it holds
							// afterwards is copied into row k, which replaces the row-1 curve
							// Default built. If the read leaves the array unchanged, the row
							// becomes identity.
							byte[]	expand=new byte[VpProcManager.PROC_MAX];
							for(l=0;l<VpProcManager.PROC_MAX;l++) {
								expand[l]=(byte)l;
							}
							// For example, column 0 of the second procedure's table "Step[f]" is
							// read from the key "1.Step[f]_ex.0".
							string	expname=string.Format("{0}.{1}_ex.{2}",i,Procedure[i].NameTable[j],k);
							Argument.Get(expname,expand,expand,0);
							for(l=0;l<VpProcManager.PROC_MAX;l++) {
								Procedure[i].TableExpand[j,k,l]=expand[l];
							}
						}
					}
				}
			}
			// True is returned even when no procedures were read.
			return	true;
		}
		/// <summary>カーブ情報が再展開を望む指定になっていた場合展開する
		/// </summary>
		public void		DevelopConvertTable() {
			// Recomputes every TableExpand row of every procedure in the list from its table
			// parameters, independent of the cursor and of the categories.
			int			i,j,k,l;
			double		side,mid,pow,dim;
			CoreTable	ctable=new CoreTable();
			for(i=0;i<NumberOfProcedure;i++) {
				for(j=0;j<Procedure[i].NumberOfTable;j++) {
					// Value 1 of each column is checked. A negative value in any one of the three
					// columns switches the whole table to identity expansion in all three rows,
					// and no curve is built.
					if(Procedure[i].ParamTable[j,0,1]<0
					|| Procedure[i].ParamTable[j,1,1]<0
					|| Procedure[i].ParamTable[j,2,1]<0) {
						// 展開を指定されている
						for(k=0;k<3;k++) {
							for(l=0;l<VpProcManager.PROC_MAX;l++) {
								Procedure[i].TableExpand[j,k,l]=(byte)l;
							}
						}
					}
					else {
						// とりあえずデフォルト設定
						for(k=0;k<3;k++) {
							// Each column k gets its own curve, scaled as in Default. Line's
							// "MinEdge[f]" column 0 holds 20, 100, 100 and 50, giving side 0.02,
							// mid 1.0, pow 1.0 and dim 0.5.
							side=Procedure[i].ParamTable[j,k,0]*0.001;
							mid =Procedure[i].ParamTable[j,k,1]*0.01;
							pow =Procedure[i].ParamTable[j,k,2]*0.01;
							dim =Procedure[i].ParamTable[j,k,3]*0.01;
							// Init runs before every column, so no curve from the previous column
							// or table carries over.
							ctable.Init();
							// A side of exactly 0 skips both curve calls and keeps the table that
							// Init left. Default, by contrast, calls Sigmoid for side 0.
							if(side!=0.0) {
								if(side>=0.0) {
									ctable.Sigmoid(side,mid,pow,dim);
								}
								// 指数の値が負のとき
								else {
									ctable.TwinSigmoid(-side,mid,pow,dim);
								}
							}
							// Copies Tbl entries 0..PROC_MAX-1 into row k.
							for(l=0;l<VpProcManager.PROC_MAX;l++) {
								Procedure[i].TableExpand[j,k,l]=ctable.Tbl[l];
							}
						}
					}
				}
			}
		}
		/// <summary>Procedureを動画構成ファイルにセーブする
		/// </summary>
		public bool		SaveSource(string filename) {
			// SetStart is called on the shared Argument before anything is set. The header, the
			// count and the per-procedure keys are then written in the layout LoadSourceCore
			// reads.
			Argument.SetStart();
			SetHeader(Argument);
			Argument.Set("NumberOfProcedure",NumberOfProcedure);
			for(int i=0;i<NumberOfProcedure;i++) {
				int		j,k,l;
				// Math.Abs maps a negative code to the same NameProc entry as its positive value.
				// A save-and-load round trip needs NameProc[code] to be the string that ProcCode
				// maps back to that code.
				int		code=Math.Abs(Procedure[i].ProcedureCode);
				Argument.Set(string.Format("{0}.ProcedureName",i),NameProc[code],false);
				for(j=0;j<Procedure[i].NumberOfInt;j++) {
					for(k=0;k<3;k++) {
						// Every column of every integer is written, including the copies Default
						// made for category 0.
						Argument.Set(string.Format("{0}.{1}.{2}",i,Procedure[i].NameInt[j],k),Procedure[i].ParamInt[j,k]);
					}
				}
				for(j=0;j<Procedure[i].NumberOfTable;j++) {
					for(k=0;k<3;k++) {
						for(l=0;l<4;l++) {
							Argument.Set(string.Format("{0}.{1}.{2}.{3}",i,Procedure[i].NameTable[j],k,l),Procedure[i].ParamTable[j,k,l]);
						}
						// The full expansion row is written for each column, so files carry all
						// three rows even where Default or DevelopConvertTable would rebuild them.
						byte[]	expand=new byte[VpProcManager.PROC_MAX];
						for(l=0;l<VpProcManager.PROC_MAX;l++) {
							expand[l]=Procedure[i].TableExpand[j,k,l];
						}
						string	expname=string.Format("{0}.{1}_ex.{2}",i,Procedure[i].NameTable[j],k);
						// The byte array is passed with its length PROC_MAX, and LoadSourceCore
						// reads it back under the same key.
						Argument.Set(expname,expand,VpProcManager.PROC_MAX);
					}
				}
			}
			// Returns the outcome of Argument.Save; the in-memory list is unchanged either way.
			return	Argument.Save(filename);
		}
		/// <summary>ArgumentにProcedure.Headerを設定
		/// </summary>
		public void		SetHeader(CoreArgument arg) {
			// Writes each Header field under a fixed key, with true as the last argument for the
			// string fields. These keys must stay identical to the ones GetHeader reads.
			arg.Set("Version"				,Header.Version);
			arg.Set("ID"					,Header.ID,true);
			arg.Set("Title"					,Header.Title,true);
			arg.Set("Description"			,Header.Description,true);
			arg.Set("Author"				,Header.Author,true);
			arg.Set("Copyright"				,Header.Copyright,true);
			arg.Set("Url"					,Header.Url,true);
			arg.Set("Password"				,Header.Password,true);
			arg.Set("BaseAgent"				,Header.BaseAgent,true);
			arg.Set("CodeSign"				,Header.CodeSign,true);
			arg.Set("SignatureScale"		,Header.SignatureScale);
			arg.Set("SignatureTypeAnchor"	,Header.SignatureTypeAnchor);
			arg.Set("SignaturePosX"			,Header.SignaturePosX);
			arg.Set("SignaturePosY"			,Header.SignaturePosY);
			arg.Set("SignatureRotation"		,Header.SignatureRotation);
			arg.Set("SignatureWight"		,Header.SignatureWight);
		}
		/// <summary>ArgumentからProcedure.Headerを設定
		/// </summary>
		public void		GetHeader(CoreArgument arg) {
			// Reads the header back using the fallback arguments given here, such as 100 for
			// "Version" and 1000 for "SignatureScale". String fields are read through out
			// parameters, each with its own numeric argument and the same true flag that SetHeader
			// uses.
			Header.Version				=arg.Get("Version"				,100);
			arg.Get("ID"					,"",out Header.ID,PROC_MAX,true );
			arg.Get("Title"					,"",out Header.Title,64,true );
			arg.Get("Description"			,"",out Header.Description,PROC_MAX,true );
			arg.Get("Author"				,"",out Header.Author,64,true );
			arg.Get("Copyright"				,"",out Header.Copyright,64,true );
			arg.Get("Url"					,"",out Header.Url,PROC_MAX,true );
			arg.Get("Password"				,"",out Header.Password,64,true );
			arg.Get("BaseAgent"				,"",out Header.BaseAgent,32,true );
			arg.Get("CodeSign"				,"",out Header.CodeSign,PROC_MAX,true );
			Header.SignatureScale		=arg.Get("SignatureScale"		,1000);
			Header.SignatureTypeAnchor	=arg.Get("SignatureTypeAnchor"	,0);
			Header.SignaturePosX		=arg.Get("SignaturePosX"		,100);
			Header.SignaturePosY		=arg.Get("SignaturePosY"		,100);
			Header.SignatureRotation	=arg.Get("SignatureRotation"	,0);
			// "SignatureWight" falls back to PROC_MAX, another use of that constant as a value.
			Header.SignatureWight		=arg.Get("SignatureWight"		,PROC_MAX);
			
		}
		/// <summary>
		/// Unlike Default, this copies column 1 into columns 0 and 2 for every integer and every
		/// table of every listed procedure, whatever its category. Any separately set columns 0 and
		/// 2 are lost, and TableExpand is not touched.
		/// </summary>
		public void InitRequest() {
			// リクエストを設定
			for(int i=0;i<NumberOfProcedure;i++) {
				for(int j=0;j<Procedure[i].NumberOfInt;j++) {
					Procedure[i].ParamInt[j,0]=Procedure[i].ParamInt[j,2]=Procedure[i].ParamInt[j,1];}
				for(int j=0;j<Procedure[i].NumberOfTable;j++) {
					for(int k=0;k<4;k++) {
						Procedure[i].ParamTable[j,0,k]=Procedure[i].ParamTable[j,2,k]=Procedure[i].ParamTable[j,1,k];}
				}
			}
		}
	}
}
