<?xml version="1.0" encoding="us-ascii"?>
<!-- Turns the catalog.xml written by TaskCatalog into catalog.html. Each artist's block opens on a
     line of its own (id first), its header starts the next line and its footer stands alone on one
     line: ProcessXml cuts header to footer out into include/<id>.txt when optimising for the web. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">

  <xsl:output method="html" version="1.0" encoding="iso-8859-1" indent="no"/>

  <xsl:key name="byGroup" match="Artist" use="@group"/>

  <xsl:variable name="nl" select="'&#10;'"/>

  <xsl:template match="/">
    <html><xsl:value-of select="$nl"/>
    <head><xsl:value-of select="$nl"/>
    <title><xsl:value-of select="Catalog/@title"/></title><xsl:value-of select="$nl"/>
    <link rel="stylesheet" type="text/css" href="catalog.css"/><xsl:value-of select="$nl"/>
    <link rel="stylesheet" type="text/css" href="theme.css"/><xsl:value-of select="$nl"/>
    <link rel="stylesheet" type="text/css" href="print.css" media="print"/><xsl:value-of select="$nl"/>
    <xsl:if test="Catalog/@indexed = 'Y'">
      <script type="text/javascript" src="jquery.js"></script><xsl:value-of select="$nl"/>
      <script type="text/javascript" src="jquery.hoverIntent.js"></script><xsl:value-of select="$nl"/>
      <script type="text/javascript" src="catalog.js"></script><xsl:value-of select="$nl"/>
    </xsl:if>
    </head><xsl:value-of select="$nl"/>
    <body><xsl:value-of select="$nl"/>
    <h1><xsl:value-of select="Catalog/@title"/></h1><xsl:value-of select="$nl"/>
    <xsl:if test="Catalog/@indexed = 'Y'">
      <div class="index"><span class="indexTitle">[Artist]</span><xsl:value-of select="$nl"/>
      <xsl:for-each select="Catalog/Artist[generate-id() = generate-id(key('byGroup', @group)[1])]">
        <div class="indexGroup"><span class="indexLetter"><xsl:value-of select="@group"/></span>
        <xsl:for-each select="key('byGroup', @group)">
          <xsl:text> </xsl:text><a class="indexEntry" href="#{@id}" data-artist="{@id}"><xsl:value-of select="Name"/></a>
        </xsl:for-each>
        </div><xsl:value-of select="$nl"/>
      </xsl:for-each>
      </div><xsl:value-of select="$nl"/>
    </xsl:if>
    <div class="artists"><xsl:value-of select="$nl"/>
    <xsl:apply-templates select="Catalog/Artist"/>
    </div><xsl:value-of select="$nl"/>
    </body><xsl:value-of select="$nl"/>
    </html><xsl:value-of select="$nl"/>
  </xsl:template>

  <xsl:template match="Artist">
    <div id="{@id}" class="artist"><xsl:value-of select="$nl"/>
    <div class="artistHeader"><span class="artistName"><xsl:value-of select="Name"/></span>
      <xsl:if test="AjaxSearch"><span class="ajaxSearch artistSearch"></span></xsl:if>
      <div class="artistInfo">
        <xsl:if test="Image">
          <div class="artistImgContainer"><div class="artistImage"><img src="{Image}" alt=""/></div></div>
        </xsl:if>
        <xsl:call-template name="Info">
          <xsl:with-param name="short" select="Bio"/>
          <xsl:with-param name="full" select="FullBio"/>
        </xsl:call-template>
      </div>
    </div><xsl:value-of select="$nl"/>
    <xsl:apply-templates select="Album"/>
    <div class="artistFooter"></div><xsl:value-of select="$nl"/>
    </div><xsl:value-of select="$nl"/>
  </xsl:template>

  <xsl:template match="Album">
    <div class="album">
      <xsl:if test="Image"><div class="albumCover"><img src="{Image}" alt=""/></div></xsl:if>
      <div class="albumBody">
        <div class="albumHeader"><span class="albumName"><xsl:value-of select="Name"/></span>
          <xsl:if test="Year"><span class="albumYear"> (<xsl:value-of select="Year"/>)</span></xsl:if>
          <xsl:if test="AjaxSearch"><span class="ajaxSearch albumSearch"></span></xsl:if>
        </div>
        <xsl:if test="Summary">
          <div class="albumInfo">
            <xsl:call-template name="Info">
              <xsl:with-param name="short" select="Summary"/>
              <xsl:with-param name="full" select="FullSummary"/>
            </xsl:call-template>
          </div>
        </xsl:if>
        <xsl:apply-templates select="Tracks"/>
      </div>
    </div><xsl:value-of select="$nl"/>
  </xsl:template>

  <xsl:template match="Tracks">
    <div class="tracks">
      <xsl:for-each select="Grouping">
        <div class="grouping">
          <xsl:if test="@header != ''"><div class="groupingHeader"><xsl:value-of select="@header"/></div></xsl:if>
          <xsl:for-each select="Track">
            <div class="track">
              <xsl:if test="DiscNumber"><span class="discNumber"><xsl:value-of select="DiscNumber"/>.</span></xsl:if>
              <xsl:if test="TrackNumber"><span class="trackNumber"><xsl:value-of select="TrackNumber"/></span></xsl:if>
              <span class="trackName"><xsl:value-of select="Name"/></span>
              <xsl:if test="Rating"><span class="rating"><xsl:value-of select="Rating"/></span></xsl:if>
            </div>
          </xsl:for-each>
        </div>
      </xsl:for-each>
    </div>
  </xsl:template>

  <!-- The short text with a "more" link when a full text exists, and the full text with "less". -->
  <xsl:template name="Info">
    <xsl:param name="short"/>
    <xsl:param name="full"/>
    <xsl:if test="$short">
      <span class="info">
        <span class="lessInfo"><xsl:value-of select="$short"/>
          <xsl:if test="$full"><a class="moreLink" href="#">more</a></xsl:if>
        </span>
        <span class="moreInfo">
          <xsl:choose>
            <xsl:when test="$full"><xsl:value-of select="$full"/><a class="lessLink" href="#">less</a></xsl:when>
            <xsl:otherwise><xsl:value-of select="$short"/></xsl:otherwise>
          </xsl:choose>
        </span>
      </span>
    </xsl:if>
  </xsl:template>

</xsl:stylesheet>
