/*
 * Parses a token stream for a free-format MPS model into a CommonTree, with one method per grammar
 * rule. The entry point modell calls the section rules in a fixed order: name, rows, columns, rhs,
 * then the optional ranges, bounds and sos, then endata and EOF. Each section rule loops over its
 * own card rule and picks alternatives by peeking up to four tokens ahead with input.LA. Every
 * rule builds its subtree through the shared adaptor field from a nil root, either making its
 * header token the root or leaving a flat list that the caller splices into its own tree. Any
 * RecognitionException is rethrown at once, so the first token that does not fit ends the parse.
 */
namespace Optimization.Importer.MPS
{
using Antlr.Runtime;

using Antlr.Runtime.Tree;

/// <summary>
/// Recursive-descent parser whose rule methods share the inherited input stream and recognizer
/// state plus the adaptor field. A caller constructs it on an ITokenStream and calls modell to
/// parse a complete model into one tree.
/// </summary>
internal class FreeMPSParser : Parser
{
    /// <summary>
    /// Indexed by token type: each constant below equals the position of its name in this array,
    /// e.g. IDENTIFIER is 5 and tokenNames[5] is "IDENTIFIER". The first four entries are the
    /// runtime's reserved types. TokenNames returns this array, so renumbering a constant without
    /// reordering this list would make error messages name the wrong token.
    /// </summary>
    public static readonly string[] tokenNames = new string[] {
        "<invalid>", "<EOR>", "<DOWN>", "<UP>", "NAMEINDICATORCARD", "IDENTIFIER", "KEYWORDFREE", "ROWINDICATORCARD", "COLUMNINDICATORCARD", "RHSINDICATORCARD", "RANGESINDICATORCARD", "BOUNDSINDICATORCARD", "SOSINDICATORCARD", "ENDATAINDICATORCARD", "ROWTYPE", "NUMERICALVALUE", "BOUNDKEY", "SOSTYPE", "KEYWORDMARKER", "STARTMARKER", "ENDMARKER", "LETTER", "CHARACTER", "WS", "DIGIT", "DIGITS", "LINE_COMMENT"
    };
    /// <summary>
    /// Token type numbers that the rule methods compare with input.LA results and pass to Match.
    /// They must agree with the types carried by the tokens in the input stream, because no lookup
    /// by name happens while parsing.
    /// </summary>
    public const int RHSINDICATORCARD = 9;
    public const int KEYWORDMARKER = 18;
    public const int LINE_COMMENT = 26;
    public const int LETTER = 21;
    public const int NAMEINDICATORCARD = 4;
    public const int DIGITS = 25;
    public const int ENDATAINDICATORCARD = 13;
    public const int BOUNDSINDICATORCARD = 11;
    public const int STARTMARKER = 19;
    public const int ENDMARKER = 20;
    public const int ROWINDICATORCARD = 7;
    public const int SOSINDICATORCARD = 12;
    /// <summary>
    /// End-of-input type. modell matches it last, so any token left after the ENDATA card makes the
    /// parse fail instead of being ignored.
    /// </summary>
    public const int EOF = -1;
    public const int CHARACTER = 22;
    public const int WS = 23;
    public const int COLUMNINDICATORCARD = 8;
    public const int ROWTYPE = 14;
    public const int IDENTIFIER = 5;
    public const int RANGESINDICATORCARD = 10;
    public const int KEYWORDFREE = 6;
    public const int SOSTYPE = 17;
    public const int DIGIT = 24;
    public const int BOUNDKEY = 16;
    public const int NUMERICALVALUE = 15;



        /// <summary>
        /// Convenience constructor that gives the parser its own fresh RecognizerSharedState.
        /// </summary>
        public FreeMPSParser(ITokenStream input)
    		: this(input, new RecognizerSharedState()) {
        }

        /// <summary>
        /// The state object holds the follow stack index (_fsp) and the errorRecovery flag that the
        /// rule methods update. InitializeCyclicDFAs has nothing to set up, because every decision
        /// in the rules is an inline lookahead test.
        /// </summary>
        public FreeMPSParser(ITokenStream input, RecognizerSharedState state)
    		: base(input, state) {
            InitializeCyclicDFAs();

        }
        
    /// <summary>
    /// Creates and links every tree node. Every rule casts the adaptor's results to CommonTree, so
    /// a replacement adaptor must produce CommonTree nodes or the casts throw InvalidCastException.
    /// </summary>
    protected ITreeAdaptor adaptor = new CommonTreeAdaptor();

    /// <summary>
    /// Rules read the adaptor field each time they run, so a new adaptor set here takes effect from
    /// the next rule call. Set it before calling modell to get a consistent tree.
    /// </summary>
    public ITreeAdaptor TreeAdaptor
    {
        get { return this.adaptor; }
        set {
    	this.adaptor = value;
    	}
    }

    /// <summary>
    /// Used by the recognizer runtime to turn token types into names when it reports errors.
    /// </summary>
    override public string[] TokenNames {
    	get { return FreeMPSParser.tokenNames; }
    }

    /// <summary>
    /// Grammar name that the recognizer reports. It plays no part in parsing.
    /// </summary>
    override public string GrammarFileName {
    	get { return "FreeMPS.g"; }
    }



    // $ANTLR start "modell"
    public FreeMPSParser.modell_return modell() // throws RecognitionException [1]
    {   
        // Start is the first token not yet consumed. It is taken before any matching so that the
        // finished tree can later be tied to the token range it came from.
        FreeMPSParser.modell_return retval = new FreeMPSParser.modell_return();
        retval.Start = input.LT(1);

        CommonTree root_0 = null;

        IToken EOF11 = null;
        FreeMPSParser.name_return name7 = default(FreeMPSParser.name_return);

        FreeMPSParser.rows_return rows8 = default(FreeMPSParser.rows_return);

        FreeMPSParser.columns_return columns9 = default(FreeMPSParser.columns_return);

        FreeMPSParser.rhs_return rhs10 = default(FreeMPSParser.rhs_return);

        FreeMPSParser.ranges_return ranges12 = default(FreeMPSParser.ranges_return);

        FreeMPSParser.bounds_return bounds13 = default(FreeMPSParser.bounds_return);

        FreeMPSParser.sos_return sos14 = default(FreeMPSParser.sos_return);


        try 
    	{
            {
            	// Nil root: the sections are added under it as siblings. The result is therefore a
            	// list, not a single rooted node, unless post-processing collapses it.
            	root_0 = (CommonTree)adaptor.Nil();

            	// Every sub-rule call is bracketed by PushFollow and _fsp--. PushFollow pushes the
            	// set of tokens that may follow the call so the runtime can consult it on a
            	// mismatch, and _fsp-- pops it after the call returns. Keep these pairs balanced
            	// when editing.
            	PushFollow(FOLLOW_name_in_modell57);
            	name7 = name();
            	state._fsp--;

            	// The NAME, ROWS and COLUMNS results each have their card as root. The later
            	// sections return flat nil lists, which AddChild splices into this root one node
            	// at a time.
            	adaptor.AddChild(root_0, name7.Tree);
            	PushFollow(FOLLOW_rows_in_modell59);
            	rows8 = rows();
            	state._fsp--;

            	adaptor.AddChild(root_0, rows8.Tree);
            	PushFollow(FOLLOW_columns_in_modell61);
            	columns9 = columns();
            	state._fsp--;

            	adaptor.AddChild(root_0, columns9.Tree);
            	PushFollow(FOLLOW_rhs_in_modell63);
            	rhs10 = rhs();
            	state._fsp--;

            	adaptor.AddChild(root_0, rhs10.Tree);
            	// Each optional section is parsed only when the next token is its header card. So
            	// RANGES, BOUNDS and SOS may each appear at most once and only in this order. For
            	// example, a RANGES card after BOUNDS is not taken here and reaches endata's Match
            	// instead.
            	int alt1 = 2;
            	int LA1_0 = input.LA(1);

            	if ( (LA1_0 == RANGESINDICATORCARD) )
            	{
            	    alt1 = 1;
            	}
            	switch (alt1) 
            	{
            	    case 1 :
            	        {
            	        	PushFollow(FOLLOW_ranges_in_modell65);
            	        	ranges12 = ranges();
            	        	state._fsp--;

            	        	adaptor.AddChild(root_0, ranges12.Tree);

            	        }
            	        break;

            	}

            	int alt2 = 2;
            	int LA2_0 = input.LA(1);

            	if ( (LA2_0 == BOUNDSINDICATORCARD) )
            	{
            	    alt2 = 1;
            	}
            	switch (alt2) 
            	{
            	    case 1 :
            	        {
            	        	PushFollow(FOLLOW_bounds_in_modell68);
            	        	bounds13 = bounds();
            	        	state._fsp--;

            	        	adaptor.AddChild(root_0, bounds13.Tree);

            	        }
            	        break;

            	}

            	int alt3 = 2;
            	int LA3_0 = input.LA(1);

            	if ( (LA3_0 == SOSINDICATORCARD) )
            	{
            	    alt3 = 1;
            	}
            	switch (alt3) 
            	{
            	    case 1 :
            	        {
            	        	PushFollow(FOLLOW_sos_in_modell71);
            	        	sos14 = sos();
            	        	state._fsp--;

            	        	adaptor.AddChild(root_0, sos14.Tree);

            	        }
            	        break;

            	}

            	// endata is mandatory and comes after every optional section. Nothing may follow
            	// it except end of input.
            	PushFollow(FOLLOW_endata_in_modell74);
            	endata();
            	state._fsp--;

            	// Matching EOF makes any leftover tokens an error. The EOF token itself is not
            	// added to the tree.
            	EOF11=(IToken)Match(input,EOF,FOLLOW_EOF_in_modell77); 


            }



            // Stop is the last token the rule consumed, found by looking one token back.
            retval.Stop = input.LT(-1);

            	// RulePostProcessing collapses a nil root with exactly one child to that child. A
            	// nil root with several sections is returned as it is. SetTokenBoundaries then
            	// records the Start to Stop range on the resulting tree.
            	retval.Tree = (CommonTree)adaptor.RulePostProcessing(root_0);
            	adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);

        }
        catch (RecognitionException e)
    	{
            // No recovery is attempted. The exception goes straight to the caller of modell and
            // the partial tree is abandoned.
            throw e;
        }
        return retval;
    }

    // $ANTLR start "name"
    public FreeMPSParser.name_return name() // throws RecognitionException [1]
    {   
        FreeMPSParser.name_return retval = new FreeMPSParser.name_return();
        retval.Start = input.LT(1);

        CommonTree root_0 = null;

        IToken NAMEINDICATORCARD15 = null;
        IToken IDENTIFIER16 = null;
        IToken KEYWORDFREE17 = null;

        CommonTree NAMEINDICATORCARD15_tree=null;
        CommonTree IDENTIFIER16_tree=null;
        CommonTree KEYWORDFREE17_tree=null;

        try 
    	{
            {
            	root_0 = (CommonTree)adaptor.Nil();

            	// A missing NAME card throws from Match before any other section is read.
            	NAMEINDICATORCARD15=(IToken)Match(input,NAMEINDICATORCARD,FOLLOW_NAMEINDICATORCARD_in_name89); 
            	NAMEINDICATORCARD15_tree = (CommonTree)adaptor.Create(NAMEINDICATORCARD15);
            	// BecomeRoot makes the NAME card the root, so the optional tokens below become its
            	// children.
            	root_0 = (CommonTree)adaptor.BecomeRoot(NAMEINDICATORCARD15_tree, root_0);

            	// The two trailing tokens are optional and tested separately with one token of
            	// lookahead. NAME alone, NAME plus an identifier, NAME plus KEYWORDFREE, or all
            	// three are accepted, but KEYWORDFREE must come after the identifier.
            	int alt4 = 2;
            	int LA4_0 = input.LA(1);

            	if ( (LA4_0 == IDENTIFIER) )
            	{
            	    alt4 = 1;
            	}
            	switch (alt4) 
            	{
            	    case 1 :
            	        {
            	        	IDENTIFIER16=(IToken)Match(input,IDENTIFIER,FOLLOW_IDENTIFIER_in_name93); 
            	        		IDENTIFIER16_tree = (CommonTree)adaptor.Create(IDENTIFIER16);
            	        		adaptor.AddChild(root_0, IDENTIFIER16_tree);


            	        }
            	        break;

            	}

            	int alt5 = 2;
            	int LA5_0 = input.LA(1);

            	if ( (LA5_0 == KEYWORDFREE) )
            	{
            	    alt5 = 1;
            	}
            	switch (alt5) 
            	{
            	    case 1 :
            	        {
            	        	KEYWORDFREE17=(IToken)Match(input,KEYWORDFREE,FOLLOW_KEYWORDFREE_in_name98); 
            	        		KEYWORDFREE17_tree = (CommonTree)adaptor.Create(KEYWORDFREE17);
            	        		adaptor.AddChild(root_0, KEYWORDFREE17_tree);


            	        }
            	        break;

            	}

            }

            retval.Stop = input.LT(-1);

            	retval.Tree = (CommonTree)adaptor.RulePostProcessing(root_0);
            	adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);

        }
        catch (RecognitionException e)
    	{
            throw e;
        }
        return retval;
    }

    // $ANTLR start "rows"
    public FreeMPSParser.rows_return rows() // throws RecognitionException [1]
    {   
        FreeMPSParser.rows_return retval = new FreeMPSParser.rows_return();
        retval.Start = input.LT(1);

        CommonTree root_0 = null;

        IToken ROWINDICATORCARD18 = null;
        FreeMPSParser.rowdatacard_return rowdatacard19 = default(FreeMPSParser.rowdatacard_return);


        CommonTree ROWINDICATORCARD18_tree=null;

        try 
    	{
            {
            	root_0 = (CommonTree)adaptor.Nil();

            	ROWINDICATORCARD18=(IToken)Match(input,ROWINDICATORCARD,FOLLOW_ROWINDICATORCARD_in_rows113); 
            	ROWINDICATORCARD18_tree = (CommonTree)adaptor.Create(ROWINDICATORCARD18);
            	// The ROWS card becomes the root, and each row card subtree is attached to it as a
            	// child.
            	root_0 = (CommonTree)adaptor.BecomeRoot(ROWINDICATORCARD18_tree, root_0);

            	// One-or-more loop, where cnt6 counts the rows parsed so far. When the next token
            	// is not ROWTYPE, the loop ends if at least one row was read; otherwise it throws
            	// EarlyExitException, so a ROWS section with no rows fails.
            	int cnt6 = 0;
            	do 
            	{
            	    int alt6 = 2;
            	    int LA6_0 = input.LA(1);

            	    if ( (LA6_0 == ROWTYPE) )
            	    {
            	        alt6 = 1;
            	    }


            	    if ( alt6 == 1 )
            		{
            		    PushFollow(FOLLOW_rowdatacard_in_rows117);
            		    rowdatacard19 = rowdatacard();
            		    state._fsp--;

            		    adaptor.AddChild(root_0, rowdatacard19.Tree);
            		}
            		else
            		{
            		    if ( cnt6 >= 1 ) break;
            		    EarlyExitException eee6 =
            		        new EarlyExitException(6, input);
            		    throw eee6;
            	    }
            	    cnt6++;
            	} while (true);

            }

            retval.Stop = input.LT(-1);

            	retval.Tree = (CommonTree)adaptor.RulePostProcessing(root_0);
            	adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);

        }
        catch (RecognitionException e)
    	{
            throw e;
        }
        return retval;
    }

    // $ANTLR start "columns"
    public FreeMPSParser.columns_return columns() // throws RecognitionException [1]
    {   
        FreeMPSParser.columns_return retval = new FreeMPSParser.columns_return();
        retval.Start = input.LT(1);

        CommonTree root_0 = null;

        IToken COLUMNINDICATORCARD20 = null;
        FreeMPSParser.columndatacards_return columndatacards21 = default(FreeMPSParser.columndatacards_return);


        CommonTree COLUMNINDICATORCARD20_tree=null;

        try 
    	{
            {
            	root_0 = (CommonTree)adaptor.Nil();

            	COLUMNINDICATORCARD20=(IToken)Match(input,COLUMNINDICATORCARD,FOLLOW_COLUMNINDICATORCARD_in_columns133); 
            	COLUMNINDICATORCARD20_tree = (CommonTree)adaptor.Create(COLUMNINDICATORCARD20);
            	// The COLUMNS card becomes the root. columndatacards returns a flat list, and
            	// AddChild attaches each of its column subtrees and marker nodes directly under
            	// this root.
            	root_0 = (CommonTree)adaptor.BecomeRoot(COLUMNINDICATORCARD20_tree, root_0);

            	PushFollow(FOLLOW_columndatacards_in_columns136);
            	columndatacards21 = columndatacards();
            	state._fsp--;

            	adaptor.AddChild(root_0, columndatacards21.Tree);

            }

            retval.Stop = input.LT(-1);

            	retval.Tree = (CommonTree)adaptor.RulePostProcessing(root_0);
            	adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);

        }
        catch (RecognitionException e)
    	{
            throw e;
        }
        return retval;
    }

    // $ANTLR start "rhs"
    public FreeMPSParser.rhs_return rhs() // throws RecognitionException [1]
    {   
        FreeMPSParser.rhs_return retval = new FreeMPSParser.rhs_return();
        retval.Start = input.LT(1);

        CommonTree root_0 = null;

        IToken RHSINDICATORCARD22 = null;
        FreeMPSParser.rhsdatacards_return rhsdatacards23 = default(FreeMPSParser.rhsdatacards_return);


        CommonTree RHSINDICATORCARD22_tree=null;

        try 
    	{
            {
            	root_0 = (CommonTree)adaptor.Nil();

            	// Unlike ROWS and COLUMNS, the RHS card is added as a plain child, not as a root.
            	// This rule returns a flat list, the RHS node followed by one subtree per card,
            	// which modell splices into its own list.
            	RHSINDICATORCARD22=(IToken)Match(input,RHSINDICATORCARD,FOLLOW_RHSINDICATORCARD_in_rhs150); 
            		RHSINDICATORCARD22_tree = (CommonTree)adaptor.Create(RHSINDICATORCARD22);
            		adaptor.AddChild(root_0, RHSINDICATORCARD22_tree);

            	// rhsdatacards must read at least one card, so an RHS header with nothing after it
            	// fails here.
            	PushFollow(FOLLOW_rhsdatacards_in_rhs152);
            	rhsdatacards23 = rhsdatacards();
            	state._fsp--;

            	adaptor.AddChild(root_0, rhsdatacards23.Tree);

            }

            retval.Stop = input.LT(-1);

            	retval.Tree = (CommonTree)adaptor.RulePostProcessing(root_0);
            	adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);

        }
        catch (RecognitionException e)
    	{
            throw e;
        }
        return retval;
    }

    // $ANTLR start "ranges"
    public FreeMPSParser.ranges_return ranges() // throws RecognitionException [1]
    {   
        FreeMPSParser.ranges_return retval = new FreeMPSParser.ranges_return();
        retval.Start = input.LT(1);

        CommonTree root_0 = null;

        IToken RANGESINDICATORCARD24 = null;
        FreeMPSParser.rangesdatacards_return rangesdatacards25 = default(FreeMPSParser.rangesdatacards_return);


        CommonTree RANGESINDICATORCARD24_tree=null;

        try 
    	{
            {
            	root_0 = (CommonTree)adaptor.Nil();

            	// Same flat layout as rhs: the RANGES node comes first, followed by the range card
            	// subtrees.
            	RANGESINDICATORCARD24=(IToken)Match(input,RANGESINDICATORCARD,FOLLOW_RANGESINDICATORCARD_in_ranges166); 
            		RANGESINDICATORCARD24_tree = (CommonTree)adaptor.Create(RANGESINDICATORCARD24);
            		adaptor.AddChild(root_0, RANGESINDICATORCARD24_tree);

            	PushFollow(FOLLOW_rangesdatacards_in_ranges168);
            	rangesdatacards25 = rangesdatacards();
            	state._fsp--;

            	adaptor.AddChild(root_0, rangesdatacards25.Tree);

            }

            retval.Stop = input.LT(-1);

            	retval.Tree = (CommonTree)adaptor.RulePostProcessing(root_0);
            	adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);

        }
        catch (RecognitionException e)
    	{
            throw e;
        }
        return retval;
    }

    // $ANTLR start "bounds"
    public FreeMPSParser.bounds_return bounds() // throws RecognitionException [1]
    {   
        FreeMPSParser.bounds_return retval = new FreeMPSParser.bounds_return();
        retval.Start = input.LT(1);

        CommonTree root_0 = null;

        IToken BOUNDSINDICATORCARD26 = null;
        FreeMPSParser.boundsdatacards_return boundsdatacards27 = default(FreeMPSParser.boundsdatacards_return);


        CommonTree BOUNDSINDICATORCARD26_tree=null;

        try 
    	{
            {
            	root_0 = (CommonTree)adaptor.Nil();

            	// Same flat layout as rhs: the BOUNDS node comes first, followed by one subtree
            	// per bound card.
            	BOUNDSINDICATORCARD26=(IToken)Match(input,BOUNDSINDICATORCARD,FOLLOW_BOUNDSINDICATORCARD_in_bounds182); 
            		BOUNDSINDICATORCARD26_tree = (CommonTree)adaptor.Create(BOUNDSINDICATORCARD26);
            		adaptor.AddChild(root_0, BOUNDSINDICATORCARD26_tree);

            	PushFollow(FOLLOW_boundsdatacards_in_bounds184);
            	boundsdatacards27 = boundsdatacards();
            	state._fsp--;

            	adaptor.AddChild(root_0, boundsdatacards27.Tree);

            }

            retval.Stop = input.LT(-1);

            	retval.Tree = (CommonTree)adaptor.RulePostProcessing(root_0);
            	adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);

        }
        catch (RecognitionException e)
    	{
            throw e;
        }
        return retval;
    }

    // $ANTLR start "sos"
    public FreeMPSParser.sos_return sos() // throws RecognitionException [1]
    {   
        FreeMPSParser.sos_return retval = new FreeMPSParser.sos_return();
        retval.Start = input.LT(1);

        CommonTree root_0 = null;

        IToken SOSINDICATORCARD28 = null;
        FreeMPSParser.setdeclarationcard_return setdeclarationcard29 = default(FreeMPSParser.setdeclarationcard_return);

        FreeMPSParser.memberdeclarationcard_return memberdeclarationcard30 = default(FreeMPSParser.memberdeclarationcard_return);


        CommonTree SOSINDICATORCARD28_tree=null;

        try 
    	{
            {
            	root_0 = (CommonTree)adaptor.Nil();

            	// The SOS header is kept as the plain first element of the returned list.
            	SOSINDICATORCARD28=(IToken)Match(input,SOSINDICATORCARD,FOLLOW_SOSINDICATORCARD_in_sos198); 
            		SOSINDICATORCARD28_tree = (CommonTree)adaptor.Create(SOSINDICATORCARD28);
            		adaptor.AddChild(root_0, SOSINDICATORCARD28_tree);

            	// Outer loop that needs at least one set. Each set is a setdeclarationcard
            	// followed by one or more member cards, counted by cnt7. A member list ends at the
            	// first token that is not IDENTIFIER: a SOSTYPE then starts the next set, and any
            	// other token ends the section.
            	int cnt8 = 0;
            	do 
            	{
            	    int alt8 = 2;
            	    int LA8_0 = input.LA(1);

            	    if ( (LA8_0 == SOSTYPE) )
            	    {
            	        alt8 = 1;
            	    }


            	    if ( alt8 == 1 )
            		{
            		    PushFollow(FOLLOW_setdeclarationcard_in_sos201);
            		    setdeclarationcard29 = setdeclarationcard();
            		    state._fsp--;

            		    // Set and member nodes all go flat into the same list, so grouping
            		    // survives only through order. Each SOSTYPE node opens a set, and the
            		    // IDENTIFIER and NUMERICALVALUE pairs after it are that set's members.
            		    // Example: SOSTYPE, A, 1, B, 2, SOSTYPE, C, 3 gives two sets.
            		    adaptor.AddChild(root_0, setdeclarationcard29.Tree);
            		    int cnt7 = 0;
            		    do 
            		    {
            		        int alt7 = 2;
            		        int LA7_0 = input.LA(1);

            		        if ( (LA7_0 == IDENTIFIER) )
            		        {
            		            alt7 = 1;
            		        }


            		        if ( alt7 == 1 )
            		    	{
            		    	    PushFollow(FOLLOW_memberdeclarationcard_in_sos203);
            		    	    memberdeclarationcard30 = memberdeclarationcard();
            		    	    state._fsp--;

            		    	    adaptor.AddChild(root_0, memberdeclarationcard30.Tree);
            		    	}
            		    	else
            		    	{
            		    	    // A set header with no member card after it throws
            		    	    // EarlyExitException. This happens, for example, when SOSTYPE is
            		    	    // directly followed by another SOSTYPE.
            		    	    if ( cnt7 >= 1 ) break;
            		    	    EarlyExitException eee7 =
            		    	        new EarlyExitException(7, input);
            		    	    throw eee7;
            		        }
            		        cnt7++;
            		    } while (true);

            		}
            		else
            		{
            		    // Reached when the next token is not SOSTYPE. This throws if the SOS
            		    // header was not followed by any set.
            		    if ( cnt8 >= 1 ) break;
            		    EarlyExitException eee8 =
            		        new EarlyExitException(8, input);
            		    throw eee8;
            	    }
            	    cnt8++;
            	} while (true);

            }

            retval.Stop = input.LT(-1);

            	retval.Tree = (CommonTree)adaptor.RulePostProcessing(root_0);
            	adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);

        }
        catch (RecognitionException e)
    	{
            throw e;
        }
        return retval;
    }

    // $ANTLR start "endata"
    public FreeMPSParser.endata_return endata() // throws RecognitionException [1]
    {   
        FreeMPSParser.endata_return retval = new FreeMPSParser.endata_return();
        retval.Start = input.LT(1);

        CommonTree root_0 = null;

        IToken ENDATAINDICATORCARD31 = null;

        CommonTree ENDATAINDICATORCARD31_tree=null;

        try 
    	{
            {
            	root_0 = (CommonTree)adaptor.Nil();

            	// The returned list holds only the ENDATA node. modell adds it after the optional
            	// sections.
            	ENDATAINDICATORCARD31=(IToken)Match(input,ENDATAINDICATORCARD,FOLLOW_ENDATAINDICATORCARD_in_endata216); 
            		ENDATAINDICATORCARD31_tree = (CommonTree)adaptor.Create(ENDATAINDICATORCARD31);
            		adaptor.AddChild(root_0, ENDATAINDICATORCARD31_tree);


            }

            retval.Stop = input.LT(-1);

            	retval.Tree = (CommonTree)adaptor.RulePostProcessing(root_0);
            	adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);

        }
        catch (RecognitionException e)
    	{
            throw e;
        }
        return retval;
    }

    // $ANTLR start "rowdatacard"
    public FreeMPSParser.rowdatacard_return rowdatacard() // throws RecognitionException [1]
    {   
        FreeMPSParser.rowdatacard_return retval = new FreeMPSParser.rowdatacard_return();
        retval.Start = input.LT(1);

        CommonTree root_0 = null;

        IToken ROWTYPE32 = null;
        IToken IDENTIFIER33 = null;

        CommonTree ROWTYPE32_tree=null;
        CommonTree IDENTIFIER33_tree=null;

        try 
    	{
            {
            	root_0 = (CommonTree)adaptor.Nil();

            	{
            		// ROWTYPE becomes the root and the row name its only child. For example, a
            		// ROWTYPE token followed by IDENTIFIER COST gives a ROWTYPE node with the
            		// single child COST.
            		ROWTYPE32=(IToken)Match(input,ROWTYPE,FOLLOW_ROWTYPE_in_rowdatacard232); 
            		ROWTYPE32_tree = (CommonTree)adaptor.Create(ROWTYPE32);
            		root_0 = (CommonTree)adaptor.BecomeRoot(ROWTYPE32_tree, root_0);

            		IDENTIFIER33=(IToken)Match(input,IDENTIFIER,FOLLOW_IDENTIFIER_in_rowdatacard235); 
            		IDENTIFIER33_tree = (CommonTree)adaptor.Create(IDENTIFIER33);
            		adaptor.AddChild(root_0, IDENTIFIER33_tree);

            	}

            }

            retval.Stop = input.LT(-1);

            	retval.Tree = (CommonTree)adaptor.RulePostProcessing(root_0);
            	adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);

        }
        catch (RecognitionException e)
    	{
            throw e;
        }
        return retval;
    }

    // $ANTLR start "columndatacards"
    public FreeMPSParser.columndatacards_return columndatacards() // throws RecognitionException [1]
    {   
        FreeMPSParser.columndatacards_return retval = new FreeMPSParser.columndatacards_return();
        retval.Start = input.LT(1);

        CommonTree root_0 = null;

        FreeMPSParser.columndatacard_return columndatacard34 = default(FreeMPSParser.columndatacard_return);

        FreeMPSParser.block_return block35 = default(FreeMPSParser.block_return);



        try 
    	{
            {
            	root_0 = (CommonTree)adaptor.Nil();

            	// Each item is chosen by lookahead. SOSTYPE starts a marker block, IDENTIFIER then
            	// IDENTIFIER is a column card, and IDENTIFIER then KEYWORDMARKER is a marker
            	// block. Any other pair leaves alt9 at 3 and ends the loop, or throws
            	// EarlyExitException if nothing was read yet, so COLUMNS needs at least one card
            	// or block.
            	int cnt9 = 0;
            	do 
            	{
            	    int alt9 = 3;
            	    int LA9_0 = input.LA(1);

            	    if ( (LA9_0 == SOSTYPE) )
            	    {
            	        alt9 = 2;
            	    }
            	    else if ( (LA9_0 == IDENTIFIER) )
            	    {
            	        // At this level, IDENTIFIER KEYWORDMARKER is sent to block without
            	        // checking whether a STARTMARKER follows. An end marker that appears here
            	        // therefore fails inside startmarker's Match.
            	        int LA9_2 = input.LA(2);

            	        if ( (LA9_2 == IDENTIFIER) )
            	        {
            	            alt9 = 1;
            	        }
            	        else if ( (LA9_2 == KEYWORDMARKER) )
            	        {
            	            alt9 = 2;
            	        }


            	    }


            	    if ( alt9 == 1 )
            		{
            		    PushFollow(FOLLOW_columndatacard_in_columndatacards249);
            		    columndatacard34 = columndatacard();
            		    state._fsp--;

            		    // A column card comes back as one subtree rooted at the column name, while
            		    // a block comes back as a flat list. AddChild splices the block's nodes
            		    // individually into this list.
            		    adaptor.AddChild(root_0, columndatacard34.Tree);
            		}
            		else if ( alt9 == 2 )
            		{
            		    PushFollow(FOLLOW_block_in_columndatacards253);
            		    block35 = block();
            		    state._fsp--;

            		    adaptor.AddChild(root_0, block35.Tree);
            		}
            		else
            		{
            		    if ( cnt9 >= 1 ) break;
            		    EarlyExitException eee9 =
            		        new EarlyExitException(9, input);
            		    throw eee9;
            	    }
            	    cnt9++;
            	} while (true);

            }

            retval.Stop = input.LT(-1);

            	retval.Tree = (CommonTree)adaptor.RulePostProcessing(root_0);
            	adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);

        }
        catch (RecognitionException e)
    	{
            throw e;
        }
        return retval;
    }

    // $ANTLR start "rhsdatacards"
    public FreeMPSParser.rhsdatacards_return rhsdatacards() // throws RecognitionException [1]
    {   
        FreeMPSParser.rhsdatacards_return retval = new FreeMPSParser.rhsdatacards_return();
        retval.Start = input.LT(1);

        CommonTree root_0 = null;

        FreeMPSParser.rhsdatacard_return rhsdatacard36 = default(FreeMPSParser.rhsdatacard_return);



        try 
    	{
            {
            	root_0 = (CommonTree)adaptor.Nil();

            	int cnt10 = 0;
            	do 
            	{
            	    int alt10 = 2;
            	    int LA10_0 = input.LA(1);

            	    // A card may start with IDENTIFIER or with an RHSINDICATORCARD token. Further
            	    // RHSINDICATORCARD tokens after the header are therefore read as the leading
            	    // names of cards rather than ending the section. The loop stops at the first
            	    // other token, such as RANGESINDICATORCARD or ENDATAINDICATORCARD.
            	    if ( (LA10_0 == IDENTIFIER || LA10_0 == RHSINDICATORCARD) )
            	    {
            	        alt10 = 1;
            	    }


            	    if ( alt10 == 1 )
            		{
            		    PushFollow(FOLLOW_rhsdatacard_in_rhsdatacards267);
            		    rhsdatacard36 = rhsdatacard();
            		    state._fsp--;

            		    adaptor.AddChild(root_0, rhsdatacard36.Tree);
            		}
            		else
            		{
            		    // Throws when the token right after the RHS header can start no card, so
            		    // the RHS section needs at least one card.
            		    if ( cnt10 >= 1 ) break;
            		    EarlyExitException eee10 =
            		        new EarlyExitException(10, input);
            		    throw eee10;
            	    }
            	    cnt10++;
            	} while (true);

            }

            retval.Stop = input.LT(-1);

            	retval.Tree = (CommonTree)adaptor.RulePostProcessing(root_0);
            	adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);

        }
        catch (RecognitionException e)
    	{
            throw e;
        }
        return retval;
    }

    // $ANTLR start "rangesdatacards"
    public FreeMPSParser.rangesdatacards_return rangesdatacards() // throws RecognitionException [1]
    {   
        FreeMPSParser.rangesdatacards_return retval = new FreeMPSParser.rangesdatacards_return();
        retval.Start = input.LT(1);

        CommonTree root_0 = null;

        FreeMPSParser.rangesdatacard_return rangesdatacard37 = default(FreeMPSParser.rangesdatacard_return);



        try 
    	{
            {
            	root_0 = (CommonTree)adaptor.Nil();

            	int cnt11 = 0;
            	do 
            	{
            	    int alt11 = 2;
            	    int LA11_0 = input.LA(1);

            	    // Same rule as rhsdatacards: a RANGESINDICATORCARD token may lead a card. The
            	    // loop ends at any token other than these two types and needs at least one
            	    // card.
            	    if ( (LA11_0 == IDENTIFIER || LA11_0 == RANGESINDICATORCARD) )
            	    {
            	        alt11 = 1;
            	    }


            	    if ( alt11 == 1 )
            		{
            		    PushFollow(FOLLOW_rangesdatacard_in_rangesdatacards282);
            		    rangesdatacard37 = rangesdatacard();
            		    state._fsp--;

            		    adaptor.AddChild(root_0, rangesdatacard37.Tree);
            		}
            		else
            		{
            		    if ( cnt11 >= 1 ) break;
            		    EarlyExitException eee11 =
            		        new EarlyExitException(11, input);
            		    throw eee11;
            	    }
            	    cnt11++;
            	} while (true);

            }

            retval.Stop = input.LT(-1);

            	retval.Tree = (CommonTree)adaptor.RulePostProcessing(root_0);
            	adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);

        }
        catch (RecognitionException e)
    	{
            throw e;
        }
        return retval;
    }

    // $ANTLR start "boundsdatacards"
    public FreeMPSParser.boundsdatacards_return boundsdatacards() // throws RecognitionException [1]
    {   
        FreeMPSParser.boundsdatacards_return retval = new FreeMPSParser.boundsdatacards_return();
        retval.Start = input.LT(1);

        CommonTree root_0 = null;

        FreeMPSParser.boundsdatacard_return boundsdatacard38 = default(FreeMPSParser.boundsdatacard_return);



        try 
    	{
            {
            	root_0 = (CommonTree)adaptor.Nil();

            	int cnt12 = 0;
            	do 
            	{
            	    int alt12 = 2;
            	    int LA12_0 = input.LA(1);

            	    // Every bound card starts with BOUNDKEY, so one token decides. The loop ends
            	    // at the first other token and needs at least one card.
            	    if ( (LA12_0 == BOUNDKEY) )
            	    {
            	        alt12 = 1;
            	    }


            	    if ( alt12 == 1 )
            		{
            		    PushFollow(FOLLOW_boundsdatacard_in_boundsdatacards296);
            		    boundsdatacard38 = boundsdatacard();
            		    state._fsp--;

            		    adaptor.AddChild(root_0, boundsdatacard38.Tree);
            		}
            		else
            		{
            		    if ( cnt12 >= 1 ) break;
            		    EarlyExitException eee12 =
            		        new EarlyExitException(12, input);
            		    throw eee12;
            	    }
            	    cnt12++;
            	} while (true);

            }

            retval.Stop = input.LT(-1);

            	retval.Tree = (CommonTree)adaptor.RulePostProcessing(root_0);
            	adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);

        }
        catch (RecognitionException e)
    	{
            throw e;
        }
        return retval;
    }

    // $ANTLR start "columndatacard"
    public FreeMPSParser.columndatacard_return columndatacard() // throws RecognitionException [1]
    {   
        FreeMPSParser.columndatacard_return retval = new FreeMPSParser.columndatacard_return();
        retval.Start = input.LT(1);

        CommonTree root_0 = null;

        IToken IDENTIFIER39 = null;
        IToken IDENTIFIER40 = null;
        IToken NUMERICALVALUE41 = null;
        IToken IDENTIFIER42 = null;
        IToken NUMERICALVALUE43 = null;

        RewriteRuleTokenStream stream_IDENTIFIER = new RewriteRuleTokenStream(adaptor,"token IDENTIFIER");
        RewriteRuleTokenStream stream_NUMERICALVALUE = new RewriteRuleTokenStream(adaptor,"token NUMERICALVALUE");
        try 
    	{
            {
            	{
            		// Card shape: column name, row name, value, then optionally a second row name
            		// and value. A missing or wrongly typed token throws from Match.
            		IDENTIFIER39=(IToken)Match(input,IDENTIFIER,FOLLOW_IDENTIFIER_in_columndatacard313); 
            		 	stream_IDENTIFIER.Add(IDENTIFIER39);

            		IDENTIFIER40=(IToken)Match(input,IDENTIFIER,FOLLOW_IDENTIFIER_in_columndatacard317); 
            		 	stream_IDENTIFIER.Add(IDENTIFIER40);

            		NUMERICALVALUE41=(IToken)Match(input,NUMERICALVALUE,FOLLOW_NUMERICALVALUE_in_columndatacard321); 
            		 	stream_NUMERICALVALUE.Add(NUMERICALVALUE41);

            		// The optional pair needs two tokens of lookahead. IDENTIFIER followed by
            		// NUMERICALVALUE continues this card, while IDENTIFIER followed by IDENTIFIER
            		// is left for the next card. Example: X1 R1 1.0 R2 2.0 X2 R1 3.0 splits into
            		// two cards after 2.0.
            		int alt13 = 2;
            		int LA13_0 = input.LA(1);

            		if ( (LA13_0 == IDENTIFIER) )
            		{
            		    int LA13_1 = input.LA(2);

            		    if ( (LA13_1 == NUMERICALVALUE) )
            		    {
            		        alt13 = 1;
            		    }
            		}
            		switch (alt13) 
            		{
            		    case 1 :
            		        {
            		        	IDENTIFIER42=(IToken)Match(input,IDENTIFIER,FOLLOW_IDENTIFIER_in_columndatacard326); 
            		        	 	stream_IDENTIFIER.Add(IDENTIFIER42);

            		        	NUMERICALVALUE43=(IToken)Match(input,NUMERICALVALUE,FOLLOW_NUMERICALVALUE_in_columndatacard330); 
            		        	 	stream_NUMERICALVALUE.Add(NUMERICALVALUE43);


            		        }
            		        break;

            		}



            	}



            	// AST REWRITE
            	retval.Tree = root_0;
            	// One stream per labelled token feeds the rewrite below. IDENTIFIER42 and
            	// NUMERICALVALUE43 are still null here when the optional pair was not matched.
            	RewriteRuleTokenStream stream_v = new RewriteRuleTokenStream(adaptor, "token v", IDENTIFIER39);
            	RewriteRuleTokenStream stream_l1 = new RewriteRuleTokenStream(adaptor, "token l1", IDENTIFIER40);
            	RewriteRuleTokenStream stream_l2 = new RewriteRuleTokenStream(adaptor, "token l2", IDENTIFIER42);
            	RewriteRuleTokenStream stream_nv1 = new RewriteRuleTokenStream(adaptor, "token nv1", NUMERICALVALUE41);
            	RewriteRuleTokenStream stream_nv2 = new RewriteRuleTokenStream(adaptor, "token nv2", NUMERICALVALUE43);
            	RewriteRuleSubtreeStream stream_retval = new RewriteRuleSubtreeStream(adaptor, "rule retval", retval!=null ? retval.Tree : null);

            	// The rewrite builds v(l1(nv1), l2(nv2)): the column name is the root, and each
            	// row name is a child holding its value. For example, X1 R1 1.0 R2 2.0 gives X1
            	// with children R1(1.0) and R2(2.0).
            	root_0 = (CommonTree)adaptor.Nil();
            	{
            	    {
            	    CommonTree root_1 = (CommonTree)adaptor.Nil();
            	    root_1 = (CommonTree)adaptor.BecomeRoot(stream_v.NextNode(), root_1);

            	    CommonTree root_2 = (CommonTree)adaptor.Nil();
            	    root_2 = (CommonTree)adaptor.BecomeRoot(stream_l1.NextNode(), root_2);

            	    adaptor.AddChild(root_2, stream_nv1.NextNode());

            	    adaptor.AddChild(root_1, root_2);
            	    // The optional pair is matched as a unit, so both streams are either filled or
            	    // empty. The second row subtree is built only when they hold a token.
            	    if ( stream_l2.HasNext || stream_nv2.HasNext )
            	    {
            	        root_2 = (CommonTree)adaptor.Nil();
            	        root_2 = (CommonTree)adaptor.BecomeRoot(stream_l2.NextNode(), root_2);

            	        adaptor.AddChild(root_2, stream_nv2.NextNode());

            	        adaptor.AddChild(root_1, root_2);
            	    }
            	    stream_l2.Reset();
            	    stream_nv2.Reset();

            	    // root_1 goes under a fresh nil root. RulePostProcessing then returns root_1
            	    // itself, so the caller receives exactly one subtree per card.
            	    adaptor.AddChild(root_0, root_1);
            	    }

            	}

            	retval.Tree = root_0;retval.Tree = root_0;
            }



            retval.Stop = input.LT(-1);

            	retval.Tree = (CommonTree)adaptor.RulePostProcessing(root_0);
            	adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);

        }
        catch (RecognitionException e)
    	{
            throw e;
        }
        return retval;
    }

    // $ANTLR start "rhsdatacard"
    public FreeMPSParser.rhsdatacard_return rhsdatacard() // throws RecognitionException [1]
    {   
        FreeMPSParser.rhsdatacard_return retval = new FreeMPSParser.rhsdatacard_return();
        retval.Start = input.LT(1);

        CommonTree root_0 = null;

        IToken n = null;
        IToken IDENTIFIER46 = null;
        IToken NUMERICALVALUE47 = null;
        IToken IDENTIFIER48 = null;
        IToken NUMERICALVALUE49 = null;

        RewriteRuleTokenStream stream_RHSINDICATORCARD = new RewriteRuleTokenStream(adaptor,"token RHSINDICATORCARD");
        RewriteRuleTokenStream stream_IDENTIFIER = new RewriteRuleTokenStream(adaptor,"token IDENTIFIER");
        RewriteRuleTokenStream stream_NUMERICALVALUE = new RewriteRuleTokenStream(adaptor,"token NUMERICALVALUE");
        try 
    	{
            {
            	// The first token is the set name, and an RHSINDICATORCARD token is accepted there
            	// as well. Any other token throws NoViableAltException before anything is
            	// consumed.
            	int alt14 = 2;
            	int LA14_0 = input.LA(1);

            	if ( (LA14_0 == IDENTIFIER) )
            	{
            	    alt14 = 1;
            	}
            	else if ( (LA14_0 == RHSINDICATORCARD) )
            	{
            	    alt14 = 2;
            	}
            	else 
            	{
            	    NoViableAltException nvae_d14s0 =
            	        new NoViableAltException("", 14, 0, input);

            	    throw nvae_d14s0;
            	}
            	switch (alt14) 
            	{
            	    case 1 :
            	        {
            	        	n=(IToken)Match(input,IDENTIFIER,FOLLOW_IDENTIFIER_in_rhsdatacard373); 
            	        	 	stream_IDENTIFIER.Add(n);


            	        }
            	        break;
            	    case 2 :
            	        {
            	        	n=(IToken)Match(input,RHSINDICATORCARD,FOLLOW_RHSINDICATORCARD_in_rhsdatacard379); 
            	        	 	stream_RHSINDICATORCARD.Add(n);


            	        }
            	        break;

            	}

            	// After the name comes a row name and value pair, then an optional second pair
            	// detected with the same two-token lookahead as in columndatacard.
            	IDENTIFIER46=(IToken)Match(input,IDENTIFIER,FOLLOW_IDENTIFIER_in_rhsdatacard384); 
            	 	stream_IDENTIFIER.Add(IDENTIFIER46);

            	NUMERICALVALUE47=(IToken)Match(input,NUMERICALVALUE,FOLLOW_NUMERICALVALUE_in_rhsdatacard388); 
            	 	stream_NUMERICALVALUE.Add(NUMERICALVALUE47);

            	int alt15 = 2;
            	int LA15_0 = input.LA(1);

            	if ( (LA15_0 == IDENTIFIER) )
            	{
            	    int LA15_1 = input.LA(2);

            	    if ( (LA15_1 == NUMERICALVALUE) )
            	    {
            	        alt15 = 1;
            	    }
            	}
            	switch (alt15) 
            	{
            	    case 1 :
            	        {
            	        	IDENTIFIER48=(IToken)Match(input,IDENTIFIER,FOLLOW_IDENTIFIER_in_rhsdatacard393); 
            	        	 	stream_IDENTIFIER.Add(IDENTIFIER48);

            	        	NUMERICALVALUE49=(IToken)Match(input,NUMERICALVALUE,FOLLOW_NUMERICALVALUE_in_rhsdatacard397); 
            	        	 	stream_NUMERICALVALUE.Add(NUMERICALVALUE49);


            	        }
            	        break;

            	}



            	// AST REWRITE
            	retval.Tree = root_0;
            	RewriteRuleTokenStream stream_n = new RewriteRuleTokenStream(adaptor, "token n", n);
            	RewriteRuleTokenStream stream_l1 = new RewriteRuleTokenStream(adaptor, "token l1", IDENTIFIER46);
            	RewriteRuleTokenStream stream_l2 = new RewriteRuleTokenStream(adaptor, "token l2", IDENTIFIER48);
            	RewriteRuleTokenStream stream_nv1 = new RewriteRuleTokenStream(adaptor, "token nv1", NUMERICALVALUE47);
            	RewriteRuleTokenStream stream_nv2 = new RewriteRuleTokenStream(adaptor, "token nv2", NUMERICALVALUE49);
            	RewriteRuleSubtreeStream stream_retval = new RewriteRuleSubtreeStream(adaptor, "rule retval", retval!=null ? retval.Tree : null);

            	// Same layout as a column card, with n as the root: n(l1(nv1), l2(nv2)). When n
            	// came from an RHSINDICATORCARD token, the root node carries that token type
            	// instead of IDENTIFIER, and code reading the tree must allow for both.
            	root_0 = (CommonTree)adaptor.Nil();
            	{
            	    {
            	    CommonTree root_1 = (CommonTree)adaptor.Nil();
            	    root_1 = (CommonTree)adaptor.BecomeRoot(stream_n.NextNode(), root_1);

            	    CommonTree root_2 = (CommonTree)adaptor.Nil();
            	    root_2 = (CommonTree)adaptor.BecomeRoot(stream_l1.NextNode(), root_2);

            	    adaptor.AddChild(root_2, stream_nv1.NextNode());

            	    adaptor.AddChild(root_1, root_2);
            	    if ( stream_l2.HasNext || stream_nv2.HasNext )
            	    {
            	        root_2 = (CommonTree)adaptor.Nil();
            	        root_2 = (CommonTree)adaptor.BecomeRoot(stream_l2.NextNode(), root_2);

            	        adaptor.AddChild(root_2, stream_nv2.NextNode());

            	        adaptor.AddChild(root_1, root_2);
            	    }
            	    stream_l2.Reset();
            	    stream_nv2.Reset();

            	    adaptor.AddChild(root_0, root_1);
            	    }

            	}

            	retval.Tree = root_0;retval.Tree = root_0;
            }



            retval.Stop = input.LT(-1);

            	retval.Tree = (CommonTree)adaptor.RulePostProcessing(root_0);
            	adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);

        }
        catch (RecognitionException e)
    	{
            throw e;
        }
        return retval;
    }

    // $ANTLR start "rangesdatacard"
    public FreeMPSParser.rangesdatacard_return rangesdatacard() // throws RecognitionException [1]
    {   
        FreeMPSParser.rangesdatacard_return retval = new FreeMPSParser.rangesdatacard_return();
        retval.Start = input.LT(1);

        CommonTree root_0 = null;

        IToken n = null;
        IToken IDENTIFIER52 = null;
        IToken NUMERICALVALUE53 = null;
        IToken IDENTIFIER54 = null;
        IToken NUMERICALVALUE55 = null;

        RewriteRuleTokenStream stream_RANGESINDICATORCARD = new RewriteRuleTokenStream(adaptor,"token RANGESINDICATORCARD");
        RewriteRuleTokenStream stream_IDENTIFIER = new RewriteRuleTokenStream(adaptor,"token IDENTIFIER");
        RewriteRuleTokenStream stream_NUMERICALVALUE = new RewriteRuleTokenStream(adaptor,"token NUMERICALVALUE");
        try 
    	{
            {
            	// The first token is the ranges set name, either an IDENTIFIER or a
            	// RANGESINDICATORCARD token. Any other token throws NoViableAltException before
            	// anything is consumed.
            	int alt16 = 2;
            	int LA16_0 = input.LA(1);

            	if ( (LA16_0 == IDENTIFIER) )
            	{
            	    alt16 = 1;
            	}
            	else if ( (LA16_0 == RANGESINDICATORCARD) )
            	{
            	    alt16 = 2;
            	}
            	else 
            	{
            	    NoViableAltException nvae_d16s0 =
            	        new NoViableAltException("", 16, 0, input);

            	    throw nvae_d16s0;
            	}
            	switch (alt16) 
            	{
            	    case 1 :
            	        {
            	        	n=(IToken)Match(input,IDENTIFIER,FOLLOW_IDENTIFIER_in_rangesdatacard437); 
            	        	 	stream_IDENTIFIER.Add(n);


            	        }
            	        break;
            	    case 2 :
            	        {
            	        	n=(IToken)Match(input,RANGESINDICATORCARD,FOLLOW_RANGESINDICATORCARD_in_rangesdatacard443); 
            	        	 	stream_RANGESINDICATORCARD.Add(n);


            	        }
            	        break;

            	}

            	IDENTIFIER52=(IToken)Match(input,IDENTIFIER,FOLLOW_IDENTIFIER_in_rangesdatacard448); 
            	 	stream_IDENTIFIER.Add(IDENTIFIER52);

            	NUMERICALVALUE53=(IToken)Match(input,NUMERICALVALUE,FOLLOW_NUMERICALVALUE_in_rangesdatacard452); 
            	 	stream_NUMERICALVALUE.Add(NUMERICALVALUE53);

            	// An IDENTIFIER followed by NUMERICALVALUE continues this card with a second pair.
            	// An IDENTIFIER followed by anything else is left for the next card.
            	int alt17 = 2;
            	int LA17_0 = input.LA(1);

            	if ( (LA17_0 == IDENTIFIER) )
            	{
            	    int LA17_1 = input.LA(2);

            	    if ( (LA17_1 == NUMERICALVALUE) )
            	    {
            	        alt17 = 1;
            	    }
            	}
            	switch (alt17) 
            	{
            	    case 1 :
            	        {
            	        	IDENTIFIER54=(IToken)Match(input,IDENTIFIER,FOLLOW_IDENTIFIER_in_rangesdatacard457); 
            	        	 	stream_IDENTIFIER.Add(IDENTIFIER54);

            	        	NUMERICALVALUE55=(IToken)Match(input,NUMERICALVALUE,FOLLOW_NUMERICALVALUE_in_rangesdatacard461); 
            	        	 	stream_NUMERICALVALUE.Add(NUMERICALVALUE55);


            	        }
            	        break;

            	}



            	// AST REWRITE
            	retval.Tree = root_0;
            	RewriteRuleTokenStream stream_n = new RewriteRuleTokenStream(adaptor, "token n", n);
            	RewriteRuleTokenStream stream_l1 = new RewriteRuleTokenStream(adaptor, "token l1", IDENTIFIER52);
            	RewriteRuleTokenStream stream_l2 = new RewriteRuleTokenStream(adaptor, "token l2", IDENTIFIER54);
            	RewriteRuleTokenStream stream_nv1 = new RewriteRuleTokenStream(adaptor, "token nv1", NUMERICALVALUE53);
            	RewriteRuleTokenStream stream_nv2 = new RewriteRuleTokenStream(adaptor, "token nv2", NUMERICALVALUE55);
            	RewriteRuleSubtreeStream stream_retval = new RewriteRuleSubtreeStream(adaptor, "rule retval", retval!=null ? retval.Tree : null);

            	// The tree is n(l1(nv1), l2(nv2)), as for rhs cards. The root may carry the
            	// RANGESINDICATORCARD type when that token supplied the name.
            	root_0 = (CommonTree)adaptor.Nil();
            	{
            	    {
            	    CommonTree root_1 = (CommonTree)adaptor.Nil();
            	    root_1 = (CommonTree)adaptor.BecomeRoot(stream_n.NextNode(), root_1);

            	    CommonTree root_2 = (CommonTree)adaptor.Nil();
            	    root_2 = (CommonTree)adaptor.BecomeRoot(stream_l1.NextNode(), root_2);

            	    adaptor.AddChild(root_2, stream_nv1.NextNode());

            	    adaptor.AddChild(root_1, root_2);
            	    if ( stream_l2.HasNext || stream_nv2.HasNext )
            	    {
            	        root_2 = (CommonTree)adaptor.Nil();
            	        root_2 = (CommonTree)adaptor.BecomeRoot(stream_l2.NextNode(), root_2);

            	        adaptor.AddChild(root_2, stream_nv2.NextNode());

            	        adaptor.AddChild(root_1, root_2);
            	    }
            	    stream_l2.Reset();
            	    stream_nv2.Reset();

            	    adaptor.AddChild(root_0, root_1);
            	    }

            	}

            	retval.Tree = root_0;retval.Tree = root_0;
            }



            retval.Stop = input.LT(-1);

            	retval.Tree = (CommonTree)adaptor.RulePostProcessing(root_0);
            	adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);

        }
        catch (RecognitionException e)
    	{
            throw e;
        }
        return retval;
    }

    // $ANTLR start "boundsdatacard"
    public FreeMPSParser.boundsdatacard_return boundsdatacard() // throws RecognitionException [1]
    {   
        FreeMPSParser.boundsdatacard_return retval = new FreeMPSParser.boundsdatacard_return();
        retval.Start = input.LT(1);

        CommonTree root_0 = null;

        IToken k = null;
        IToken n = null;
        IToken v = null;
        IToken nv = null;

        RewriteRuleTokenStream stream_BOUNDSINDICATORCARD = new RewriteRuleTokenStream(adaptor,"token BOUNDSINDICATORCARD");
        RewriteRuleTokenStream stream_BOUNDKEY = new RewriteRuleTokenStream(adaptor,"token BOUNDKEY");
        RewriteRuleTokenStream stream_IDENTIFIER = new RewriteRuleTokenStream(adaptor,"token IDENTIFIER");
        RewriteRuleTokenStream stream_NUMERICALVALUE = new RewriteRuleTokenStream(adaptor,"token NUMERICALVALUE");
        try 
    	{
            {
            	// Card shape: bound key, set name (an IDENTIFIER or a BOUNDSINDICATORCARD token),
            	// column name, optional value. A set name of any other type throws
            	// NoViableAltException.
            	k=(IToken)Match(input,BOUNDKEY,FOLLOW_BOUNDKEY_in_boundsdatacard499); 
            	 	stream_BOUNDKEY.Add(k);

            	int alt18 = 2;
            	int LA18_0 = input.LA(1);

            	if ( (LA18_0 == IDENTIFIER) )
            	{
            	    alt18 = 1;
            	}
            	else if ( (LA18_0 == BOUNDSINDICATORCARD) )
            	{
            	    alt18 = 2;
            	}
            	else 
            	{
            	    NoViableAltException nvae_d18s0 =
            	        new NoViableAltException("", 18, 0, input);

            	    throw nvae_d18s0;
            	}
            	switch (alt18) 
            	{
            	    case 1 :
            	        {
            	        	n=(IToken)Match(input,IDENTIFIER,FOLLOW_IDENTIFIER_in_boundsdatacard504); 
            	        	 	stream_IDENTIFIER.Add(n);


            	        }
            	        break;
            	    case 2 :
            	        {
            	        	n=(IToken)Match(input,BOUNDSINDICATORCARD,FOLLOW_BOUNDSINDICATORCARD_in_boundsdatacard510); 
            	        	 	stream_BOUNDSINDICATORCARD.Add(n);


            	        }
            	        break;

            	}

            	v=(IToken)Match(input,IDENTIFIER,FOLLOW_IDENTIFIER_in_boundsdatacard515); 
            	 	stream_IDENTIFIER.Add(v);

            	// A single NUMERICALVALUE after the column name is taken as the value. Because the
            	// next card must start with BOUNDKEY, one token of lookahead is enough.
            	int alt19 = 2;
            	int LA19_0 = input.LA(1);

            	if ( (LA19_0 == NUMERICALVALUE) )
            	{
            	    alt19 = 1;
            	}
            	switch (alt19) 
            	{
            	    case 1 :
            	        {
            	        	nv=(IToken)Match(input,NUMERICALVALUE,FOLLOW_NUMERICALVALUE_in_boundsdatacard519); 
            	        	 	stream_NUMERICALVALUE.Add(nv);


            	        }
            	        break;

            	}



            	// AST REWRITE
            	retval.Tree = root_0;
            	RewriteRuleTokenStream stream_n = new RewriteRuleTokenStream(adaptor, "token n", n);
            	RewriteRuleTokenStream stream_v = new RewriteRuleTokenStream(adaptor, "token v", v);
            	RewriteRuleTokenStream stream_nv = new RewriteRuleTokenStream(adaptor, "token nv", nv);
            	RewriteRuleTokenStream stream_k = new RewriteRuleTokenStream(adaptor, "token k", k);
            	RewriteRuleSubtreeStream stream_retval = new RewriteRuleSubtreeStream(adaptor, "rule retval", retval!=null ? retval.Tree : null);

            	// The rewrite reorders the tokens. The set name becomes the root, the column name
            	// its child, and the bound key plus the optional value become children of the
            	// column. For example, a card k S X1 4.0 gives S(X1(k, 4.0)), and without a value
            	// it gives S(X1(k)).
            	root_0 = (CommonTree)adaptor.Nil();
            	{
            	    {
            	    CommonTree root_1 = (CommonTree)adaptor.Nil();
            	    root_1 = (CommonTree)adaptor.BecomeRoot(stream_n.NextNode(), root_1);

            	    CommonTree root_2 = (CommonTree)adaptor.Nil();
            	    root_2 = (CommonTree)adaptor.BecomeRoot(stream_v.NextNode(), root_2);

            	    adaptor.AddChild(root_2, stream_k.NextNode());

            	    // The value node is added only when a NUMERICALVALUE was matched, so code
            	    // reading the tree must expect a column node with either one or two children.
            	    if ( stream_nv.HasNext )
            	    {
            	        adaptor.AddChild(root_2, stream_nv.NextNode());

            	    }
            	    stream_nv.Reset();

            	    adaptor.AddChild(root_1, root_2);
            	    adaptor.AddChild(root_0, root_1);
            	    }

            	}

            	retval.Tree = root_0;retval.Tree = root_0;
            }



            retval.Stop = input.LT(-1);

            	retval.Tree = (CommonTree)adaptor.RulePostProcessing(root_0);
            	adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);

        }
        catch (RecognitionException e)
    	{
            throw e;
        }
        return retval;
    }

    // $ANTLR start "setdeclarationcard"
    public FreeMPSParser.setdeclarationcard_return setdeclarationcard() // throws RecognitionException [1]
    {   
        FreeMPSParser.setdeclarationcard_return retval = new FreeMPSParser.setdeclarationcard_return();
        retval.Start = input.LT(1);

        CommonTree root_0 = null;

        IToken SOSTYPE61 = null;
        IToken set62 = null;

        CommonTree SOSTYPE61_tree=null;

        try 
    	{
            {
            	root_0 = (CommonTree)adaptor.Nil();

            	// The SOSTYPE node is added as a plain element with no root.
            	SOSTYPE61=(IToken)Match(input,SOSTYPE,FOLLOW_SOSTYPE_in_setdeclarationcard553); 
            		SOSTYPE61_tree = (CommonTree)adaptor.Create(SOSTYPE61);
            		adaptor.AddChild(root_0, SOSTYPE61_tree);

            	// The second token may be IDENTIFIER or NUMERICALVALUE and is checked by hand. It
            	// is consumed without creating a node, so the returned tree holds only the SOSTYPE
            	// node.
            	set62 = (IToken)input.LT(1);
            	if ( input.LA(1) == IDENTIFIER || input.LA(1) == NUMERICALVALUE ) 
            	{
            	    input.Consume();
            	    // A successful match clears the errorRecovery flag in the shared state.
            	    state.errorRecovery = false;
            	}
            	else 
            	{
            	    // When neither type fits, MismatchedSetException is thrown without consuming
            	    // the token.
            	    MismatchedSetException mse = new MismatchedSetException(null,input);
            	    throw mse;
            	}


            }

            retval.Stop = input.LT(-1);

            	retval.Tree = (CommonTree)adaptor.RulePostProcessing(root_0);
            	adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);

        }
        catch (RecognitionException e)
    	{
            throw e;
        }
        return retval;
    }

    // $ANTLR start "memberdeclarationcard"
    public FreeMPSParser.memberdeclarationcard_return memberdeclarationcard() // throws RecognitionException [1]
    {   
        FreeMPSParser.memberdeclarationcard_return retval = new FreeMPSParser.memberdeclarationcard_return();
        retval.Start = input.LT(1);

        CommonTree root_0 = null;

        IToken IDENTIFIER63 = null;
        IToken NUMERICALVALUE64 = null;

        CommonTree IDENTIFIER63_tree=null;
        CommonTree NUMERICALVALUE64_tree=null;

        try 
    	{
            {
            	root_0 = (CommonTree)adaptor.Nil();

            	// Both tokens are added as plain siblings under no root. sos therefore receives
            	// them as two consecutive nodes after the set's SOSTYPE node.
            	IDENTIFIER63=(IToken)Match(input,IDENTIFIER,FOLLOW_IDENTIFIER_in_memberdeclarationcard571); 
            		IDENTIFIER63_tree = (CommonTree)adaptor.Create(IDENTIFIER63);
            		adaptor.AddChild(root_0, IDENTIFIER63_tree);

            	NUMERICALVALUE64=(IToken)Match(input,NUMERICALVALUE,FOLLOW_NUMERICALVALUE_in_memberdeclarationcard573); 
            		NUMERICALVALUE64_tree = (CommonTree)adaptor.Create(NUMERICALVALUE64);
            		adaptor.AddChild(root_0, NUMERICALVALUE64_tree);

            }

            retval.Stop = input.LT(-1);

            	retval.Tree = (CommonTree)adaptor.RulePostProcessing(root_0);
            	adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);

        }
        catch (RecognitionException e)
    	{
            throw e;
        }
        return retval;
    }

    // $ANTLR start "block"
    public FreeMPSParser.block_return block() // throws RecognitionException [1]
    {   
        FreeMPSParser.block_return retval = new FreeMPSParser.block_return();
        retval.Start = input.LT(1);

        CommonTree root_0 = null;

        FreeMPSParser.startmarker_return startmarker65 = default(FreeMPSParser.startmarker_return);

        FreeMPSParser.columndatacard_return columndatacard66 = default(FreeMPSParser.columndatacard_return);

        FreeMPSParser.block_return block67 = default(FreeMPSParser.block_return);

        FreeMPSParser.endmarker_return endmarker68 = default(FreeMPSParser.endmarker_return);



        try 
    	{
            {
            	root_0 = (CommonTree)adaptor.Nil();

            	// A block opens with a start marker; a mismatch there throws before any card is
            	// read.
            	PushFollow(FOLLOW_startmarker_in_block587);
            	startmarker65 = startmarker();
            	state._fsp--;

            	adaptor.AddChild(root_0, startmarker65.Tree);
            	// Each pass looks up to four tokens ahead to tell a nested block's start marker
            	// from this block's end marker, since both begin with an optional SOSTYPE, then
            	// IDENTIFIER and KEYWORDMARKER. Only a following STARTMARKER picks a nested block,
            	// and IDENTIFIER then IDENTIFIER picks a column card. Anything else, including the
            	// end marker, leaves alt20 at 3 and ends the loop.
            	int cnt20 = 0;
            	do 
            	{
            	    int alt20 = 3;
            	    int LA20_0 = input.LA(1);

            	    if ( (LA20_0 == SOSTYPE) )
            	    {
            	        int LA20_2 = input.LA(2);

            	        if ( (LA20_2 == IDENTIFIER) )
            	        {
            	            int LA20_3 = input.LA(3);

            	            if ( (LA20_3 == KEYWORDMARKER) )
            	            {
            	                int LA20_5 = input.LA(4);

            	                if ( (LA20_5 == STARTMARKER) )
            	                {
            	                    alt20 = 2;
            	                }


            	            }


            	        }


            	    }
            	    else if ( (LA20_0 == IDENTIFIER) )
            	    {
            	        int LA20_4 = input.LA(2);

            	        if ( (LA20_4 == IDENTIFIER) )
            	        {
            	            alt20 = 1;
            	        }
            	        else if ( (LA20_4 == KEYWORDMARKER) )
            	        {
            	            int LA20_6 = input.LA(3);

            	            if ( (LA20_6 == STARTMARKER) )
            	            {
            	                alt20 = 2;
            	            }


            	        }


            	    }


            	    if ( alt20 == 1 )
            		{
            		    PushFollow(FOLLOW_columndatacard_in_block590);
            		    columndatacard66 = columndatacard();
            		    state._fsp--;

            		    adaptor.AddChild(root_0, columndatacard66.Tree);
            		}
            		else if ( alt20 == 2 )
            		{
            		    // Recursive call for a nested marker pair. Its flat list is spliced into
            		    // this block's list.
            		    PushFollow(FOLLOW_block_in_block594);
            		    block67 = block();
            		    state._fsp--;

            		    adaptor.AddChild(root_0, block67.Tree);
            		}
            		else
            		{
            		    // An empty marker pair, with no card or nested block between start and
            		    // end, throws EarlyExitException.
            		    if ( cnt20 >= 1 ) break;
            		    EarlyExitException eee20 =
            		        new EarlyExitException(20, input);
            		    throw eee20;
            	    }
            	    cnt20++;
            	} while (true);

            	// The end marker must follow. Its IDENTIFIER is not compared with the start
            	// marker's, so any name closes the block.
            	PushFollow(FOLLOW_endmarker_in_block598);
            	endmarker68 = endmarker();
            	state._fsp--;

            	// The block's list is the start marker nodes, then cards and nested block nodes,
            	// then ENDMARKER, all at one level. Nesting survives only in the order of the
            	// STARTMARKER and ENDMARKER nodes.
            	adaptor.AddChild(root_0, endmarker68.Tree);

            }

            retval.Stop = input.LT(-1);

            	retval.Tree = (CommonTree)adaptor.RulePostProcessing(root_0);
            	adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);

        }
        catch (RecognitionException e)
    	{
            throw e;
        }
        return retval;
    }

    // $ANTLR start "startmarker"
    public FreeMPSParser.startmarker_return startmarker() // throws RecognitionException [1]
    {   
        FreeMPSParser.startmarker_return retval = new FreeMPSParser.startmarker_return();
        retval.Start = input.LT(1);

        CommonTree root_0 = null;

        IToken SOSTYPE69 = null;
        IToken IDENTIFIER70 = null;
        IToken KEYWORDMARKER71 = null;
        IToken STARTMARKER72 = null;

        CommonTree SOSTYPE69_tree=null;
        CommonTree IDENTIFIER70_tree=null;
        CommonTree STARTMARKER72_tree=null;

        try 
    	{
            {
            	root_0 = (CommonTree)adaptor.Nil();

            	// The leading SOSTYPE is optional and is taken whenever the next token has that
            	// type.
            	int alt21 = 2;
            	int LA21_0 = input.LA(1);

            	if ( (LA21_0 == SOSTYPE) )
            	{
            	    alt21 = 1;
            	}
            	switch (alt21) 
            	{
            	    case 1 :
            	        {
            	        	SOSTYPE69=(IToken)Match(input,SOSTYPE,FOLLOW_SOSTYPE_in_startmarker609); 
            	        		SOSTYPE69_tree = (CommonTree)adaptor.Create(SOSTYPE69);
            	        		adaptor.AddChild(root_0, SOSTYPE69_tree);


            	        }
            	        break;

            	}

            	IDENTIFIER70=(IToken)Match(input,IDENTIFIER,FOLLOW_IDENTIFIER_in_startmarker612); 
            		IDENTIFIER70_tree = (CommonTree)adaptor.Create(IDENTIFIER70);
            		adaptor.AddChild(root_0, IDENTIFIER70_tree);

            	// KEYWORDMARKER is matched but gets no node. The list holds SOSTYPE if present,
            	// then the IDENTIFIER and the STARTMARKER node.
            	KEYWORDMARKER71=(IToken)Match(input,KEYWORDMARKER,FOLLOW_KEYWORDMARKER_in_startmarker614); 
            	STARTMARKER72=(IToken)Match(input,STARTMARKER,FOLLOW_STARTMARKER_in_startmarker617); 
            		STARTMARKER72_tree = (CommonTree)adaptor.Create(STARTMARKER72);
            		adaptor.AddChild(root_0, STARTMARKER72_tree);


            }

            retval.Stop = input.LT(-1);

            	retval.Tree = (CommonTree)adaptor.RulePostProcessing(root_0);
            	adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);

        }
        catch (RecognitionException e)
    	{
            throw e;
        }
        return retval;
    }

    // $ANTLR start "endmarker"
    public FreeMPSParser.endmarker_return endmarker() // throws RecognitionException [1]
    {   
        FreeMPSParser.endmarker_return retval = new FreeMPSParser.endmarker_return();
        retval.Start = input.LT(1);

        CommonTree root_0 = null;

        IToken SOSTYPE73 = null;
        IToken IDENTIFIER74 = null;
        IToken KEYWORDMARKER75 = null;
        IToken ENDMARKER76 = null;

        CommonTree ENDMARKER76_tree=null;

        try 
    	{
            {
            	root_0 = (CommonTree)adaptor.Nil();

            	int alt22 = 2;
            	int LA22_0 = input.LA(1);

            	if ( (LA22_0 == SOSTYPE) )
            	{
            	    alt22 = 1;
            	}
            	switch (alt22) 
            	{
            	    case 1 :
            	        {
            	        	// The optional SOSTYPE is matched but not added to the tree.
            	        	SOSTYPE73=(IToken)Match(input,SOSTYPE,FOLLOW_SOSTYPE_in_endmarker628); 
            	        }
            	        break;

            	}

            	// IDENTIFIER and KEYWORDMARKER are matched and dropped, so only the ENDMARKER node
            	// goes into the tree.
            	IDENTIFIER74=(IToken)Match(input,IDENTIFIER,FOLLOW_IDENTIFIER_in_endmarker633); 
            	KEYWORDMARKER75=(IToken)Match(input,KEYWORDMARKER,FOLLOW_KEYWORDMARKER_in_endmarker636); 
            	ENDMARKER76=(IToken)Match(input,ENDMARKER,FOLLOW_ENDMARKER_in_endmarker639); 
            		ENDMARKER76_tree = (CommonTree)adaptor.Create(ENDMARKER76);
            		adaptor.AddChild(root_0, ENDMARKER76_tree);


            }

            retval.Stop = input.LT(-1);

            	retval.Tree = (CommonTree)adaptor.RulePostProcessing(root_0);
            	adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);

        }
        catch (RecognitionException e)
    	{
            throw e;
        }
        return retval;
    }

    #region DFA
    /// <summary>
    /// Empty because no decision in this parser uses a DFA table. The constructor still calls it.
    /// </summary>
    private void InitializeCyclicDFAs()
    {
    }


 

    #endregion 


    #region Follow sets
   	/// <summary>
   	/// Follow sets, one per Match or sub-rule call, each a bit set indexed by token type. They are
   	/// passed to Match or pushed with PushFollow so the runtime can see which tokens may come next
   	/// when the current token does not fit.
   	/// </summary>
   	public static readonly BitSet FOLLOW_name_in_modell57 = new BitSet(new ulong[]{0x0000000000000080UL});
   	public static readonly BitSet FOLLOW_rows_in_modell59 = new BitSet(new ulong[]{0x0000000000000100UL});
   	public static readonly BitSet FOLLOW_columns_in_modell61 = new BitSet(new ulong[]{0x0000000000000200UL});
   	public static readonly BitSet FOLLOW_rhs_in_modell63 = new BitSet(new ulong[]{0x0000000000003C00UL});
   	public static readonly BitSet FOLLOW_ranges_in_modell65 = new BitSet(new ulong[]{0x0000000000003C00UL});
   	public static readonly BitSet FOLLOW_bounds_in_modell68 = new BitSet(new ulong[]{0x0000000000003C00UL});
   	public static readonly BitSet FOLLOW_sos_in_modell71 = new BitSet(new ulong[]{0x0000000000003C00UL});
   	public static readonly BitSet FOLLOW_endata_in_modell74 = new BitSet(new ulong[]{0x0000000000000000UL});
   	public static readonly BitSet FOLLOW_EOF_in_modell77 = new BitSet(new ulong[]{0x0000000000000002UL});
   	public static readonly BitSet FOLLOW_NAMEINDICATORCARD_in_name89 = new BitSet(new ulong[]{0x0000000000000062UL});
   	public static readonly BitSet FOLLOW_IDENTIFIER_in_name93 = new BitSet(new ulong[]{0x0000000000000042UL});
   	public static readonly BitSet FOLLOW_KEYWORDFREE_in_name98 = new BitSet(new ulong[]{0x0000000000000002UL});
   	public static readonly BitSet FOLLOW_ROWINDICATORCARD_in_rows113 = new BitSet(new ulong[]{0x0000000000004000UL});
   	public static readonly BitSet FOLLOW_rowdatacard_in_rows117 = new BitSet(new ulong[]{0x0000000000004002UL});
   	public static readonly BitSet FOLLOW_COLUMNINDICATORCARD_in_columns133 = new BitSet(new ulong[]{0x0000000000020020UL});
   	public static readonly BitSet FOLLOW_columndatacards_in_columns136 = new BitSet(new ulong[]{0x0000000000000002UL});
   	public static readonly BitSet FOLLOW_RHSINDICATORCARD_in_rhs150 = new BitSet(new ulong[]{0x0000000000000220UL});
   	public static readonly BitSet FOLLOW_rhsdatacards_in_rhs152 = new BitSet(new ulong[]{0x0000000000000002UL});
   	public static readonly BitSet FOLLOW_RANGESINDICATORCARD_in_ranges166 = new BitSet(new ulong[]{0x0000000000000420UL});
   	public static readonly BitSet FOLLOW_rangesdatacards_in_ranges168 = new BitSet(new ulong[]{0x0000000000000002UL});
   	public static readonly BitSet FOLLOW_BOUNDSINDICATORCARD_in_bounds182 = new BitSet(new ulong[]{0x0000000000010000UL});
   	public static readonly BitSet FOLLOW_boundsdatacards_in_bounds184 = new BitSet(new ulong[]{0x0000000000000002UL});
   	public static readonly BitSet FOLLOW_SOSINDICATORCARD_in_sos198 = new BitSet(new ulong[]{0x0000000000020000UL});
   	public static readonly BitSet FOLLOW_setdeclarationcard_in_sos201 = new BitSet(new ulong[]{0x0000000000000020UL});
   	public static readonly BitSet FOLLOW_memberdeclarationcard_in_sos203 = new BitSet(new ulong[]{0x0000000000020022UL});
   	public static readonly BitSet FOLLOW_ENDATAINDICATORCARD_in_endata216 = new BitSet(new ulong[]{0x0000000000000002UL});
   	public static readonly BitSet FOLLOW_ROWTYPE_in_rowdatacard232 = new BitSet(new ulong[]{0x0000000000000020UL});
   	public static readonly BitSet FOLLOW_IDENTIFIER_in_rowdatacard235 = new BitSet(new ulong[]{0x0000000000000002UL});
   	public static readonly BitSet FOLLOW_columndatacard_in_columndatacards249 = new BitSet(new ulong[]{0x0000000000020022UL});
   	public static readonly BitSet FOLLOW_block_in_columndatacards253 = new BitSet(new ulong[]{0x0000000000020022UL});
   	public static readonly BitSet FOLLOW_rhsdatacard_in_rhsdatacards267 = new BitSet(new ulong[]{0x0000000000000222UL});
   	public static readonly BitSet FOLLOW_rangesdatacard_in_rangesdatacards282 = new BitSet(new ulong[]{0x0000000000000422UL});
   	public static readonly BitSet FOLLOW_boundsdatacard_in_boundsdatacards296 = new BitSet(new ulong[]{0x0000000000010002UL});
   	public static readonly BitSet FOLLOW_IDENTIFIER_in_columndatacard313 = new BitSet(new ulong[]{0x0000000000000020UL});
   	public static readonly BitSet FOLLOW_IDENTIFIER_in_columndatacard317 = new BitSet(new ulong[]{0x0000000000008000UL});
   	public static readonly BitSet FOLLOW_NUMERICALVALUE_in_columndatacard321 = new BitSet(new ulong[]{0x0000000000000022UL});
   	public static readonly BitSet FOLLOW_IDENTIFIER_in_columndatacard326 = new BitSet(new ulong[]{0x0000000000008000UL});
   	public static readonly BitSet FOLLOW_NUMERICALVALUE_in_columndatacard330 = new BitSet(new ulong[]{0x0000000000000002UL});
   	public static readonly BitSet FOLLOW_IDENTIFIER_in_rhsdatacard373 = new BitSet(new ulong[]{0x0000000000000020UL});
   	public static readonly BitSet FOLLOW_RHSINDICATORCARD_in_rhsdatacard379 = new BitSet(new ulong[]{0x0000000000000020UL});
   	public static readonly BitSet FOLLOW_IDENTIFIER_in_rhsdatacard384 = new BitSet(new ulong[]{0x0000000000008000UL});
   	public static readonly BitSet FOLLOW_NUMERICALVALUE_in_rhsdatacard388 = new BitSet(new ulong[]{0x0000000000000022UL});
   	public static readonly BitSet FOLLOW_IDENTIFIER_in_rhsdatacard393 = new BitSet(new ulong[]{0x0000000000008000UL});
   	public static readonly BitSet FOLLOW_NUMERICALVALUE_in_rhsdatacard397 = new BitSet(new ulong[]{0x0000000000000002UL});
   	public static readonly BitSet FOLLOW_IDENTIFIER_in_rangesdatacard437 = new BitSet(new ulong[]{0x0000000000000020UL});
   	public static readonly BitSet FOLLOW_RANGESINDICATORCARD_in_rangesdatacard443 = new BitSet(new ulong[]{0x0000000000000020UL});
   	public static readonly BitSet FOLLOW_IDENTIFIER_in_rangesdatacard448 = new BitSet(new ulong[]{0x0000000000008000UL});
   	public static readonly BitSet FOLLOW_NUMERICALVALUE_in_rangesdatacard452 = new BitSet(new ulong[]{0x0000000000000022UL});
   	public static readonly BitSet FOLLOW_IDENTIFIER_in_rangesdatacard457 = new BitSet(new ulong[]{0x0000000000008000UL});
   	public static readonly BitSet FOLLOW_NUMERICALVALUE_in_rangesdatacard461 = new BitSet(new ulong[]{0x0000000000000002UL});
   	public static readonly BitSet FOLLOW_BOUNDKEY_in_boundsdatacard499 = new BitSet(new ulong[]{0x0000000000000820UL});
   	public static readonly BitSet FOLLOW_IDENTIFIER_in_boundsdatacard504 = new BitSet(new ulong[]{0x0000000000000020UL});
   	public static readonly BitSet FOLLOW_BOUNDSINDICATORCARD_in_boundsdatacard510 = new BitSet(new ulong[]{0x0000000000000020UL});
   	public static readonly BitSet FOLLOW_IDENTIFIER_in_boundsdatacard515 = new BitSet(new ulong[]{0x0000000000008002UL});
   	public static readonly BitSet FOLLOW_NUMERICALVALUE_in_boundsdatacard519 = new BitSet(new ulong[]{0x0000000000000002UL});
   	public static readonly BitSet FOLLOW_SOSTYPE_in_setdeclarationcard553 = new BitSet(new ulong[]{0x0000000000008020UL});
   	public static readonly BitSet FOLLOW_set_in_setdeclarationcard555 = new BitSet(new ulong[]{0x0000000000000002UL});
   	public static readonly BitSet FOLLOW_IDENTIFIER_in_memberdeclarationcard571 = new BitSet(new ulong[]{0x0000000000008000UL});
   	public static readonly BitSet FOLLOW_NUMERICALVALUE_in_memberdeclarationcard573 = new BitSet(new ulong[]{0x0000000000000002UL});
   	public static readonly BitSet FOLLOW_startmarker_in_block587 = new BitSet(new ulong[]{0x0000000000020020UL});
   	public static readonly BitSet FOLLOW_columndatacard_in_block590 = new BitSet(new ulong[]{0x0000000000020020UL});
   	public static readonly BitSet FOLLOW_block_in_block594 = new BitSet(new ulong[]{0x0000000000020020UL});
   	public static readonly BitSet FOLLOW_endmarker_in_block598 = new BitSet(new ulong[]{0x0000000000000002UL});
   	public static readonly BitSet FOLLOW_SOSTYPE_in_startmarker609 = new BitSet(new ulong[]{0x0000000000000020UL});
   	public static readonly BitSet FOLLOW_IDENTIFIER_in_startmarker612 = new BitSet(new ulong[]{0x0000000000040000UL});
   	public static readonly BitSet FOLLOW_KEYWORDMARKER_in_startmarker614 = new BitSet(new ulong[]{0x0000000000080000UL});
   	public static readonly BitSet FOLLOW_STARTMARKER_in_startmarker617 = new BitSet(new ulong[]{0x0000000000000002UL});
   	public static readonly BitSet FOLLOW_SOSTYPE_in_endmarker628 = new BitSet(new ulong[]{0x0000000000000020UL});
   	public static readonly BitSet FOLLOW_IDENTIFIER_in_endmarker633 = new BitSet(new ulong[]{0x0000000000040000UL});
   	public static readonly BitSet FOLLOW_KEYWORDMARKER_in_endmarker636 = new BitSet(new ulong[]{0x0000000000100000UL});
   	public static readonly BitSet FOLLOW_ENDMARKER_in_endmarker639 = new BitSet(new ulong[]{0x0000000000000002UL});

   	#endregion 


    #region Rule return scopes
    /// <summary>
    /// Result of modell. Start and Stop, from the base class, bound the consumed token range, and
    /// Tree holds the built node or list. The setter casts to CommonTree, so storing any other node
    /// type throws InvalidCastException; every return class below follows this pattern.
    /// </summary>
    public class modell_return : ParserRuleReturnScope<IToken>
    {
        private CommonTree tree;
        public object Tree
        {
        	get { return tree; }
        	set { tree = (CommonTree) value; }
        }
    }

    /// <summary>
    /// Tree is the NAME node with the optional model name and KEYWORDFREE nodes as children.
    /// </summary>
    public class name_return : ParserRuleReturnScope<IToken>
    {
        private CommonTree tree;
        public object Tree
        {
        	get { return tree; }
        	set { tree = (CommonTree) value; }
        }
    }

    /// <summary>
    /// Tree is the ROWS node with one ROWTYPE subtree per row card.
    /// </summary>
    public class rows_return : ParserRuleReturnScope<IToken>
    {
        private CommonTree tree;
        public object Tree
        {
        	get { return tree; }
        	set { tree = (CommonTree) value; }
        }
    }

    /// <summary>
    /// Tree is the COLUMNS node with the column card subtrees and the flattened marker block nodes
    /// as children.
    /// </summary>
    public class columns_return : ParserRuleReturnScope<IToken>
    {
        private CommonTree tree;
        public object Tree
        {
        	get { return tree; }
        	set { tree = (CommonTree) value; }
        }
    }

    /// <summary>
    /// Tree is a nil list: the RHS node followed by one subtree per rhs card.
    /// </summary>
    public class rhs_return : ParserRuleReturnScope<IToken>
    {
        private CommonTree tree;
        public object Tree
        {
        	get { return tree; }
        	set { tree = (CommonTree) value; }
        }
    }

    /// <summary>
    /// Tree is a nil list: the RANGES node followed by one subtree per range card.
    /// </summary>
    public class ranges_return : ParserRuleReturnScope<IToken>
    {
        private CommonTree tree;
        public object Tree
        {
        	get { return tree; }
        	set { tree = (CommonTree) value; }
        }
    }

    /// <summary>
    /// Tree is a nil list: the BOUNDS node followed by one subtree per bound card.
    /// </summary>
    public class bounds_return : ParserRuleReturnScope<IToken>
    {
        private CommonTree tree;
        public object Tree
        {
        	get { return tree; }
        	set { tree = (CommonTree) value; }
        }
    }

    /// <summary>
    /// Tree is a nil list: the SOS node, then for each set a SOSTYPE node followed by its member
    /// name and value nodes.
    /// </summary>
    public class sos_return : ParserRuleReturnScope<IToken>
    {
        private CommonTree tree;
        public object Tree
        {
        	get { return tree; }
        	set { tree = (CommonTree) value; }
        }
    }

    /// <summary>
    /// Tree is the single ENDATA node, because post-processing collapses the one-child nil root.
    /// </summary>
    public class endata_return : ParserRuleReturnScope<IToken>
    {
        private CommonTree tree;
        public object Tree
        {
        	get { return tree; }
        	set { tree = (CommonTree) value; }
        }
    }

    /// <summary>
    /// Tree is a ROWTYPE node with the row name as its only child.
    /// </summary>
    public class rowdatacard_return : ParserRuleReturnScope<IToken>
    {
        private CommonTree tree;
        public object Tree
        {
        	get { return tree; }
        	set { tree = (CommonTree) value; }
        }
    }

    /// <summary>
    /// Tree is a list of column card subtrees and block nodes, or the lone subtree when only one
    /// column card was read.
    /// </summary>
    public class columndatacards_return : ParserRuleReturnScope<IToken>
    {
        private CommonTree tree;
        public object Tree
        {
        	get { return tree; }
        	set { tree = (CommonTree) value; }
        }
    }

    /// <summary>
    /// Tree lists one subtree per rhs card, or is that subtree itself when there is only one card.
    /// </summary>
    public class rhsdatacards_return : ParserRuleReturnScope<IToken>
    {
        private CommonTree tree;
        public object Tree
        {
        	get { return tree; }
        	set { tree = (CommonTree) value; }
        }
    }

    /// <summary>
    /// Tree lists one subtree per range card, or is that subtree itself when there is only one
    /// card.
    /// </summary>
    public class rangesdatacards_return : ParserRuleReturnScope<IToken>
    {
        private CommonTree tree;
        public object Tree
        {
        	get { return tree; }
        	set { tree = (CommonTree) value; }
        }
    }

    /// <summary>
    /// Tree lists one subtree per bound card, or is that subtree itself when there is only one
    /// card.
    /// </summary>
    public class boundsdatacards_return : ParserRuleReturnScope<IToken>
    {
        private CommonTree tree;
        public object Tree
        {
        	get { return tree; }
        	set { tree = (CommonTree) value; }
        }
    }

    /// <summary>
    /// Tree is a single subtree rooted at the column name, with one or two row name children each
    /// holding a value.
    /// </summary>
    public class columndatacard_return : ParserRuleReturnScope<IToken>
    {
        private CommonTree tree;
        public object Tree
        {
        	get { return tree; }
        	set { tree = (CommonTree) value; }
        }
    }

    /// <summary>
    /// Tree is a single subtree rooted at the set name, with one or two row name children each
    /// holding a value.
    /// </summary>
    public class rhsdatacard_return : ParserRuleReturnScope<IToken>
    {
        private CommonTree tree;
        public object Tree
        {
        	get { return tree; }
        	set { tree = (CommonTree) value; }
        }
    }

    /// <summary>
    /// Tree is a single subtree rooted at the ranges set name, with one or two row name children
    /// each holding a value.
    /// </summary>
    public class rangesdatacard_return : ParserRuleReturnScope<IToken>
    {
        private CommonTree tree;
        public object Tree
        {
        	get { return tree; }
        	set { tree = (CommonTree) value; }
        }
    }

    /// <summary>
    /// Tree is rooted at the set name, with the column name as its child and the bound key and
    /// optional value under the column.
    /// </summary>
    public class boundsdatacard_return : ParserRuleReturnScope<IToken>
    {
        private CommonTree tree;
        public object Tree
        {
        	get { return tree; }
        	set { tree = (CommonTree) value; }
        }
    }

    /// <summary>
    /// Tree is the lone SOSTYPE node. The token after it was consumed without a node.
    /// </summary>
    public class setdeclarationcard_return : ParserRuleReturnScope<IToken>
    {
        private CommonTree tree;
        public object Tree
        {
        	get { return tree; }
        	set { tree = (CommonTree) value; }
        }
    }

    /// <summary>
    /// Tree is a nil list holding the member's IDENTIFIER node and NUMERICALVALUE node.
    /// </summary>
    public class memberdeclarationcard_return : ParserRuleReturnScope<IToken>
    {
        private CommonTree tree;
        public object Tree
        {
        	get { return tree; }
        	set { tree = (CommonTree) value; }
        }
    }

    /// <summary>
    /// Tree is the flat list of start marker nodes, inner cards and nested block nodes, and the
    /// ENDMARKER node.
    /// </summary>
    public class block_return : ParserRuleReturnScope<IToken>
    {
        private CommonTree tree;
        public object Tree
        {
        	get { return tree; }
        	set { tree = (CommonTree) value; }
        }
    }

    /// <summary>
    /// Tree lists the optional SOSTYPE node, the IDENTIFIER node and the STARTMARKER node.
    /// </summary>
    public class startmarker_return : ParserRuleReturnScope<IToken>
    {
        private CommonTree tree;
        public object Tree
        {
        	get { return tree; }
        	set { tree = (CommonTree) value; }
        }
    }

    /// <summary>
    /// Tree is the lone ENDMARKER node, because the other three tokens get no nodes.
    /// </summary>
    public class endmarker_return : ParserRuleReturnScope<IToken>
    {
        private CommonTree tree;
        public object Tree
        {
        	get { return tree; }
        	set { tree = (CommonTree) value; }
        }
    }
    #endregion

}
 
}
