namespace Weltatra.GenreSelectorControl.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"<menu name=""Choose genre"">
  <menu name=""Alternative Rock"">
    <item name=""Alternative Rock"" value=""96"" />
    <item name=""Avantgarde"" value=""116"" />
    <item name=""Darkwave"" value=""138"" />
    <item name=""Emo"" value=""208"" />
    <item name=""Goth Rock"" value=""124"" />
    <item name=""Grunge"" value=""76"" />
    <item name=""Indie Rock"" value=""69"" />

    <item name=""Lo-Fi"" value=""95"" />
    <item name=""Noise"" value=""33"" />
    <item name=""Oi"" value=""184"" />
    <item name=""Post Rock"" value=""117"" />
    <item name=""Psychobilly"" value=""213"" />
    <item name=""Punk"" value=""61"" />
    <item name=""Ska"" value=""123"" />
    <item name=""Stoner Rock"" value=""249"" />
  </menu>

  <menu name=""Blues"">
    <item name=""Blues Rock"" value=""100"" />
    <item name=""Chicago Blues"" value=""274"" />
    <item name=""Country Blues"" value=""195"" />
    <item name=""Delta Blues"" value=""244"" />
    <item name=""Electric Blues"" value=""228"" />
    <item name=""Harmonica Blues"" value=""245"" />
    <item name=""Modern Electric Blues"" value=""250"" />
    <item name=""Texas Blues"" value=""305"" />

  </menu>
  <menu name=""Chilled"">
    <item name=""Abstract"" value=""6"" />
    <item name=""Ambient"" value=""7"" />
    <item name=""Dark Ambient"" value=""13"" />
    <item name=""Downtempo"" value=""29"" />
    <item name=""Dub Techno"" value=""19"" />
    <item name=""Ethereal"" value=""153"" />
    <item name=""Experimental"" value=""22"" />

    <item name=""Future Jazz"" value=""30"" />
    <item name=""IDM"" value=""17"" />
    <item name=""Lounge"" value=""41"" />
    <item name=""Modern Classical"" value=""90"" />
    <item name=""New Age"" value=""129"" />
    <item name=""Smooth Jazz"" value=""82"" />
    <item name=""Tribal"" value=""24"" />
    <item name=""Trip Hop"" value=""31"" />
    <item name=""Trip-Hop"" value=""217"" />

  </menu>
  <menu name=""Classical"">
    <item name=""Baroque"" value=""253"" />
    <item name=""Classical"" value=""178"" />
    <item name=""Contemporary"" value=""107"" />
    <item name=""Modern"" value=""165"" />
    <item name=""Renaissance"" value=""233"" />
    <item name=""Romantic"" value=""230"" />
  </menu>

  <menu name=""Country &amp; Folk"">
    <item name=""Bluegrass"" value=""235"" />
    <item name=""Country"" value=""192"" />
    <item name=""Country Rock"" value=""57"" />
    <item name=""Doo Wop"" value=""252"" />
    <item name=""Folk"" value=""87"" />
    <item name=""Folk Rock"" value=""56"" />
    <item name=""Rock &amp; Roll"" value=""114"" />
    <item name=""Rockabilly"" value=""226"" />

    <item name=""Southern Rock"" value=""238"" />
  </menu>
  <menu name=""Dance"">
    <menu name=""Bass Music"">
      <item name=""Drum n Bass"" value=""21"" />
      <item name=""Dub Techno"" value=""19"" />
      <item name=""Dubstep"" value=""154"" />
      <item name=""Grime"" value=""207"" />
      <item name=""Jungle"" value=""32"" />

    </menu>
    <menu name=""Breaks &amp; Electro"">
      <item name=""Big Beat"" value=""39"" />
      <item name=""Breakbeat"" value=""12"" />
      <item name=""Breakcore"" value=""27"" />
      <item name=""Breaks"" value=""8"" />
      <item name=""Electro"" value=""28"" />
      <item name=""Freestyle"" value=""73"" />
    </menu>

    <menu name=""Hard Dance &amp; Techno"">
      <item name=""Acid"" value=""23"" />
      <item name=""Gabber"" value=""93"" />
      <item name=""Happy Hardcore"" value=""53"" />
      <item name=""Hard House"" value=""62"" />
      <item name=""Hardcore"" value=""40"" />
      <item name=""Hardstyle"" value=""180"" />
      <item name=""Jumpstyle"" value=""179"" />
      <item name=""Speedcore"" value=""83"" />

      <item name=""Techno"" value=""3"" />
      <item name=""Minimal"" value=""20"" />
    </menu>
    <menu name=""House &amp; Garage"">
      <item name=""Deep House"" value=""2"" />
      <item name=""Euro House"" value=""42"" />
      <item name=""Garage House"" value=""14"" />
      <item name=""House"" value=""5"" />
      <item name=""Latin"" value=""25"" />

      <item name=""Minimal"" value=""20"" />
      <item name=""Progressive House"" value=""50"" />
      <item name=""Tech House"" value=""4"" />
    </menu>
    <menu name=""Trance"">
      <item name=""Goa Trance"" value=""38"" />
      <item name=""Hard Trance"" value=""45"" />
      <item name=""Progressive Trance"" value=""49"" />
      <item name=""Psy-Trance"" value=""118"" />

      <item name=""Trance"" value=""10"" />
    </menu>
  </menu>
  <menu name=""Electronica"">
    <item name=""Chiptune"" value=""143"" />
    <item name=""EBM"" value=""84"" />
    <item name=""Experimental"" value=""22"" />
    <item name=""IDM"" value=""17"" />
    <item name=""Industrial"" value=""36"" />

    <item name=""Leftfield"" value=""15"" />
    <item name=""Noise"" value=""33"" />
  </menu>
  <menu name=""Funk &amp; Soul"">
    <item name=""Afrobeat"" value=""99"" />
    <item name=""Disco"" value=""51"" />
    <item name=""Doo Wop"" value=""252"" />
    <item name=""Funk"" value=""63"" />
    <item name=""Gospel"" value=""202"" />

    <item name=""Jazz-Funk"" value=""145"" />
    <item name=""Neo Soul"" value=""166"" />
    <item name=""P.Funk"" value=""194"" />
    <item name=""RnB/Swing"" value=""125"" />
    <item name=""Soul"" value=""101"" />
    <item name=""Soul-Jazz"" value=""127"" />
    <item name=""Swingbeat"" value=""220"" />
  </menu>
  <menu name=""Hard Rock &amp; Metal"">

    <item name=""Black Metal"" value=""81"" />
    <item name=""Death Metal"" value=""188"" />
    <item name=""Doom Metal"" value=""168"" />
    <item name=""Grindcore"" value=""177"" />
    <item name=""Hard Rock"" value=""141"" />
    <item name=""Heavy Metal"" value=""142"" />
    <item name=""Nu Metal"" value=""193"" />
    <item name=""Speed Metal"" value=""236"" />
    <item name=""Thrash"" value=""219"" />

    <item name=""Viking Metal"" value=""283"" />
  </menu>
  <menu name=""Jazz"">
    <menu name=""Fusion &amp; World"">
      <item name=""Acid Jazz"" value=""48"" />
      <item name=""Afrobeat"" value=""99"" />
      <item name=""Afro-Cuban Jazz"" value=""121"" />
      <item name=""Fusion"" value=""66"" />
      <item name=""Jazz-Funk"" value=""145"" />

      <item name=""Jazz-Rock"" value=""201"" />
      <item name=""Latin Jazz"" value=""113"" />
      <item name=""Smooth Jazz"" value=""82"" />
      <item name=""Soul-Jazz"" value=""127"" />
    </menu>
    <menu name=""Modern"">
      <item name=""Contemporary Jazz"" value=""46"" />
      <item name=""Free Improvisation"" value=""110"" />
      <item name=""Free Jazz"" value=""109"" />

      <item name=""Future Jazz"" value=""30"" />
      <item name=""Modal"" value=""223"" />
      <item name=""Post Bop"" value=""211"" />
      <item name=""Space-Age"" value=""171"" />
    </menu>
    <menu name=""Traditional"">
      <item name=""Big Band"" value=""60"" />
      <item name=""Bop"" value=""216"" />
      <item name=""Cool Jazz"" value=""218"" />

      <item name=""Dixieland"" value=""163"" />
      <item name=""Easy Listening"" value=""72"" />
      <item name=""Hard Bop"" value=""59"" />
      <item name=""Ragtime"" value=""162"" />
      <item name=""Swing"" value=""164"" />
    </menu>
  </menu>
  <menu name=""Latin"">
    <menu name=""Afro-Cuban"">

      <item name=""Afro-Cuban"" value=""197"" />
      <item name=""Bolero"" value=""241"" />
      <item name=""Charanga"" value=""298"" />
      <item name=""Cubano"" value=""187"" />
      <item name=""Descarga"" value=""186"" />
      <item name=""Mambo"" value=""122"" />
      <item name=""Rumba"" value=""151"" />
      <item name=""Salsa"" value=""47"" />
      <item name=""Son"" value=""288"" />

    </menu>
    <menu name=""Caribbean"">
      <item name=""Bachata"" value=""280"" />
      <item name=""Merengue"" value=""148"" />
      <item name=""Reggaeton"" value=""281"" />
      <item name=""Zouk"" value=""210"" />
    </menu>
    <menu name=""Central American"">
      <item name=""Mariachi"" value=""285"" />

      <item name=""Marimba"" value=""296"" />
      <item name=""Ranchera"" value=""258"" />
      <item name=""Tejano"" value=""282"" />
    </menu>
    <menu name=""North American"">
      <item name=""Boogaloo"" value=""198"" />
      <item name=""Pachanga"" value=""292"" />
    </menu>
    <menu name=""South American"">

      <item name=""Bossa Nova"" value=""112"" />
      <item name=""Bossanova"" value=""67"" />
      <item name=""Cumbia"" value=""150"" />
      <item name=""Lambada"" value=""269"" />
      <item name=""MPB"" value=""248"" />
      <item name=""Samba"" value=""120"" />
      <item name=""Tango"" value=""182"" />
      <item name=""Vallenato"" value=""312"" />
    </menu>

    <menu name=""Spanish"">
      <item name=""Flamenco"" value=""227"" />
    </menu>
  </menu>
  <menu name=""Pop"">
    <item name=""Ballad"" value=""79"" />
    <item name=""Brit Pop"" value=""119"" />
    <item name=""Europop"" value=""133"" />
    <item name=""Hi NRG"" value=""55"" />

    <item name=""Italo-Disco"" value=""54"" />
    <item name=""J-pop"" value=""176"" />
    <item name=""New Wave"" value=""103"" />
    <item name=""Pop Rap"" value=""78"" />
    <item name=""Pop Rock"" value=""77"" />
    <item name=""Power Pop"" value=""172"" />
    <item name=""Reggae-Pop"" value=""102"" />
    <item name=""Synth-pop"" value=""71"" />
    <item name=""Vocal"" value=""167"" />

  </menu>
  <menu name=""Rap &amp; Hip Hop"">
    <item name=""Bass Music"" value=""169"" />
    <item name=""Conscious"" value=""75"" />
    <item name=""Crunk"" value=""257"" />
    <item name=""Cut-up/DJ"" value=""94"" />
    <item name=""Gangsta"" value=""174"" />
    <item name=""Grime"" value=""207"" />
    <item name=""Hip Hop"" value=""64"" />

    <item name=""Horrorcore"" value=""232"" />
    <item name=""Instrumental"" value=""104"" />
    <item name=""Pop Rap"" value=""78"" />
    <item name=""Ragga HipHop"" value=""135"" />
    <item name=""Screw"" value=""264"" />
    <item name=""Thug Rap"" value=""190"" />
  </menu>
  <menu name=""Reggae &amp; Dub"">
    <item name=""Dancehall"" value=""136"" />

    <item name=""Dub"" value=""11"" />
    <item name=""Lovers Rock"" value=""254"" />
    <item name=""Mento"" value=""302"" />
    <item name=""Ragga"" value=""189"" />
    <item name=""Reggae"" value=""97"" />
    <item name=""Reggae Gospel"" value=""284"" />
    <item name=""Reggae-Pop"" value=""102"" />
    <item name=""Rocksteady"" value=""255"" />
    <item name=""Roots Reggae"" value=""98"" />

    <item name=""Ska"" value=""123"" />
    <item name=""Soca"" value=""181"" />
  </menu>
  <menu name=""Rock"">
    <item name=""Classic Rock"" value=""58"" />
    <menu name=""Art &amp; Prog Rock"">
      <item name=""Art Rock"" value=""158"" />
      <item name=""Garage Rock"" value=""92"" />
      <item name=""Glam"" value=""105"" />

      <item name=""Jazz-Rock"" value=""201"" />
      <item name=""Krautrock"" value=""155"" />
      <item name=""Prog Rock"" value=""159"" />
      <item name=""Psychedelic Rock"" value=""44"" />
      <item name=""Symphonic Rock"" value=""160"" />
    </menu>
    <menu name=""Rock &amp; Roll"">
      <item name=""Blues Rock"" value=""100"" />
      <item name=""Country Rock"" value=""57"" />

      <item name=""Doo Wop"" value=""252"" />
      <item name=""Rock &amp; Roll"" value=""114"" />
      <item name=""Rockabilly"" value=""226"" />
      <item name=""Southern Rock"" value=""238"" />
    </menu>
    <menu name=""Soft Rock"">
      <item name=""Acoustic"" value=""131"" />
      <item name=""Folk Rock"" value=""56"" />
      <item name=""Soft Rock"" value=""126"" />

    </menu>
  </menu>
  <menu name=""Other"">
    <menu name=""European"">
      <item name=""Chanson"" value=""156"" />
      <item name=""Europop"" value=""133"" />
      <item name=""Hi NRG"" value=""55"" />
      <item name=""Italo-Disco"" value=""54"" />
      <item name=""Schlager"" value=""128"" />

      <item name=""Zouk"" value=""210"" />
    </menu>
    <menu name=""Non-Music"">
      <item name=""Comedy"" value=""37"" />
      <item name=""Religious"" value=""108"" />
      <item name=""Sermon"" value=""265"" />
      <item name=""Spoken Word"" value=""74"" />
      <item name=""Technical"" value=""225"" />
    </menu>

    <menu name=""Novelty"">
      <item name=""Novelty"" value=""147"" />
      <item name=""Parody"" value=""80"" />
    </menu>
    <menu name=""Stage &amp; Screen"">
      <item name=""Bollywood"" value=""290"" />
      <item name=""Music Hall"" value=""256"" />
      <item name=""Musical"" value=""275"" />
      <item name=""Score"" value=""137"" />

      <item name=""Soundtrack"" value=""85"" />
      <item name=""Theme"" value=""205"" />
    </menu>
  </menu>
</menu>")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string MenuData {
            get {
                return ((string)(this["MenuData"]));
            }
            set {
                this["MenuData"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("-1")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public int SelectedGenre {
            get {
                return ((int)(this["SelectedGenre"]));
            }
            set {
                this["SelectedGenre"] = value;
            }
        }
    }
}
