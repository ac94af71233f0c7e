<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:ext="bsxsl:Extension_12_01" exclude-result-prefixes="ext">
  <!-- The document is copied as it is; its root takes Version="12.01". -->
  <xsl:template match="/*">
    <xsl:copy>
      <xsl:apply-templates select="@*[name() != 'Version']"/>
      <xsl:attribute name="Version">12.01</xsl:attribute>
      <xsl:apply-templates select="node()"/>
    </xsl:copy>
  </xsl:template>

  <xsl:template match="@*|node()">
    <xsl:copy>
      <xsl:apply-templates select="@*|node()"/>
    </xsl:copy>
  </xsl:template>

  <!-- The snap-to-floor offset leaves Position and Target and is kept as AdditionalOffset. -->
  <xsl:template match="*[AnimationSnapToFloorOffset]/Position">
    <xsl:copy-of select="ext:FixupPosition(.)"/>
  </xsl:template>

  <xsl:template match="*[AnimationSnapToFloorOffset]/Target">
    <xsl:copy-of select="ext:FixupTarget(.)"/>
  </xsl:template>

  <xsl:template match="AnimationSnapToFloorOffset">
    <xsl:copy-of select="ext:FixupSnapToFloorOffset(.)"/>
  </xsl:template>
</xsl:stylesheet>
